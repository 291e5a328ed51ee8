/*
 * Drives a collectible gift through its on-screen life: an idle spin and pulse, a celebration when
 * the lift's bounds first meet the gift-area border, a reveal in front of the camera once
 * consumed, and a claim step. Control runs from Consume, which speeds up the spin and plays the
 * reveal sounds. The first mouse click after that calls EnableClaiming, which swaps the gift for
 * the awarded lift visual or the pickup prefab and raises ReadyToClaim. Outside code then calls
 * Claim, which finishes the pickup through the base class. The audio sources kept along the way
 * let later steps stop or fade them.
 */
using System;
using System.Collections.Generic;
using Fox.Extensions;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.Visuals;
using DG.Tweening;
using UnityEngine;

namespace Valdaro.Gameplay
{
	public class GiftItem : GenericPickupItem<IGift, GiftPickupEventData>
	{
		#pragma warning disable 0649
		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField] private Renderer _giftAreaBorder;
		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField] private Transform _cameraEndPosition;
		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField] private List<GameObject> _stageCelebrationParticles;
		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField] private GameObject _newLiftRevealFX;
		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField] private GameObject _collectedFX;
		#pragma warning restore 0649

		/// <summary>
		/// Set once Consume has run; a mouse click is only taken as a claim request after that.
		/// </summary>
		private bool _collected;

		public Transform CameraEndPosition => _cameraEndPosition;

		private IGameManager _gameManager;
		private ISoundManager _soundManager;
		/// <summary>
		/// Latches GiftArea so the celebration fires only on the first overlapping frame, not on
		/// every frame after it.
		/// </summary>
		private bool         _giftAreaPassed;
		/// <summary>
		/// The lift visual or prefab spawned at reveal sits beside the gift rather than under it,
		/// so OnDestroy removes it explicitly and Claim checks it before spawning the collected
		/// effect.
		/// </summary>
		private GameObject   _giftedGameObject;
		/// <summary>
		/// Makes EnableClaiming run at most once, even with repeated clicks.
		/// </summary>
		private bool         _userClicked;
		private bool         _finishLinePassed;
		private AudioSource  _fireWorksAudioSource;
		private AudioSource  _giftRevealAudioSource;
		private AudioSource  _giftRotateAudioSource;
		private AudioSource  _celebrationAudioSource;

		public event Action<GiftItem> GiftAreaReached;
		public event Action<GiftItem> Collected;
		public event Action<GiftItem> ReadyToClaim;

		[JetBrains.Annotations.UsedImplicitly]
		private void Awake()
		{
			_gameManager  = this.GetGameManager();
			_soundManager = this.GetSoundManager();
			
			transform.DOLocalRotate(new Vector3(0f, 359f, 0f), 3f, RotateMode.WorldAxisAdd)
			         .SetRelative().SetEase(Ease.Linear).SetLoops(-1);
			transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.85f, 4, 0.7f)
			         .SetEase(Ease.OutQuad).SetLoops(-1);
		}

		protected override void Consume(GiftPickupEventData eventData)
		{
			_gameManager.CurrentLift.GiftSequenceStarted();
			Collected.SafeInvoke(this);

			// Kills the endless idle loops from Awake so they don't fight the reveal tweens that
			// follow.
			transform.DOKill();
			// Once parented to the camera, the local moves place the gift 1 unit below and 5 in
			// front of it, whatever the camera does afterwards.
			transform.SetParent(_gameManager.GameCamera.transform);
			transform.DOLocalMoveY(-1f, 1f);
			transform.DOLocalMoveZ(5f, 1f);
			_collected = true;

			transform.DOLocalRotate(new Vector3(0f,359f, 0f), 1.5f, RotateMode.WorldAxisAdd)
			         .SetRelative().SetEase(Ease.Linear).SetLoops(-1);
			transform.DOScale(new Vector3(2f, 2f, 2f), 1f);

			_giftRevealAudioSource = _soundManager.PlayClip("GiftReveal");
			_giftRotateAudioSource = _soundManager.PlayClip("GiftRotating");
		}

		protected override void VisualUpdate(IStageSession session, float deltaTime)
		{
			if (_giftAreaBorder.bounds.Intersects(session.Lift.Bounds))
			{
				GiftArea();
			}

			// Any left click counts, but only after the gift is consumed and before it was clicked
			// once.
			if (Input.GetMouseButtonDown(0) && _collected && !_userClicked)
			{
				EnableClaiming();
			}
		}
		
		private void GiftArea()
		{
			if (_giftAreaPassed)
				return;
			
			GiftAreaReached.SafeInvoke(this);
			if (_stageCelebrationParticles.Count > 0)
			{
				foreach (var fx in _stageCelebrationParticles)
				{
					fx.SetActive(true);
				}

				_fireWorksAudioSource = _soundManager.PlayClip("StageCompleteFireworks");
			}

			_celebrationAudioSource = _soundManager.PlayClip("ClappingMultiple");
			_giftAreaPassed         = true;
		}

		private void EnableClaiming()
		{
			_userClicked = true;
			if (_giftRevealAudioSource != null && _giftRevealAudioSource.isPlaying) _giftRevealAudioSource.Stop();
			if (_giftRotateAudioSource != null && _giftRotateAudioSource.isPlaying) _giftRotateAudioSource.Stop();
			if (_fireWorksAudioSource != null) _fireWorksAudioSource.Stop();
			_fireWorksAudioSource = _soundManager.PlayClip("StageCompleteFireworksDull");
			_soundManager.PlayClip("GiftCollect");
			transform.DORotate(Vector3.zero, 0.5f).OnComplete(() =>
			{
				var lift = _gameManager.GetActualLiftToClaim(Pickup);
				if (lift != null)
				{
					// The lift is spawned under the gift and then moved to the gift's parent, so
					// it stays visible when the gift is deactivated below; its scale is reset to
					// one because the gift itself was scaled to 2.
					var liftInstance = Instantiate(lift.Visual, transform, false);
					var liftVisual = liftInstance.GetComponent<LiftVisual>();
					if(liftVisual.LiftSpecialEffects != null)
						liftVisual.LiftSpecialEffects.ShowGiftRevealEffect();
					liftInstance.transform.SetParent(transform.parent);
					liftInstance.transform.localScale = UnityEngine.Vector3.one;
					_giftedGameObject = liftInstance;

					if (_newLiftRevealFX != null)
					{
						var fxgo = Instantiate(_newLiftRevealFX, liftInstance.transform, false);
						fxgo.transform.SetParent(liftInstance.transform);
						fxgo.transform.localScale    = Vector3.one;
						fxgo.transform.localPosition = new Vector3(0f, 1f, -2f);
					}
				}
				else
				{
					// Without an awarded lift, the pickup's own prefab is shown where the gift was
					// moved, but 1.6 below instead of 1; the zero-duration tweens set the position
					// at once.
					var instance = Instantiate(Pickup.Prefab, transform.parent, false);
					instance.transform.SetParent(transform.parent);
					instance.transform.DOLocalMoveZ(5f, 0f);
					instance.transform.DOLocalMoveY(-1.6f, 0f);
					_giftedGameObject = instance;
				}
				
				// The gift is hidden rather than destroyed, so Claim can still run on it and
				// OnDestroy can later remove the spawned visual.
				gameObject.SetActive(false);

				ReadyToClaim.SafeInvoke(this);
			});
		}

		public void Claim(bool wasDoubled, ILiftProfile actualAwardedLift)
		{
			// Coin count-up sounds play only for gifts that award coins and no lift.
			if (Pickup.HasCoinAward && !Pickup.HasLiftAward)
			{
				if (Pickup.AwardedCoins == 1)
				{
					_soundManager.PlayClip("CoinCountUpSingle");
				}
				else
				{
					_soundManager.PlayClip("CoinCountUp", 0f, 0.82f);
					_soundManager.PlayClip("CoinCountUpEnd", 0.82f);
				}
			}

			_soundManager.PlayClip("GiftClaim");

			if (_fireWorksAudioSource != null)
			{
				// Fireworks fade out over 4 seconds and clapping over 1, then each is stopped.
				_fireWorksAudioSource.DOFade(0f, 4f).OnComplete(() =>
				{
					_fireWorksAudioSource.Stop();
				});
			}

			if (_celebrationAudioSource != null)
			{
				_celebrationAudioSource.DOFade(0f, 1f).OnComplete(() =>
				{
					_celebrationAudioSource.Stop();
				});
			}
			
			// Calls the base Consume, not this class's override, so the reveal sequence is not
			// replayed while the base pickup handling runs with the claim data.
			base.Consume(new GiftPickupEventData
			             {
				             WasDoubled = wasDoubled,
				             ActualGiftedLift = actualAwardedLift
			             });

			if (_giftedGameObject == null)
				return;
				
			var fxgo = Instantiate(_collectedFX, _gameManager.GameCamera.transform);
			fxgo.transform.SetParent(_gameManager.GameCamera.transform);
			fxgo.transform.localScale = Vector3.one;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_giftedGameObject != null)
				Destroy(_giftedGameObject);

			transform.DOKill();
		}

		protected override void OnCollected(IGift pickup, GiftPickupEventData eventData)
		{
			if (!pickup.HasCoinAward || pickup.HasLiftAward)
				return;

			if (pickup.Trail == null || pickup.Trail.Prefab == null)
				return;

			// The trail starts at the renderer's center with z set to 0, and CollectDelay is set
			// to the same 0.75 seconds the trail is given.
			var point = _renderer.bounds.center;
			point = new UnityEngine.Vector3(point.x, point.y, 0f);
			Transform target = TrailManager.GetCoinTarget();
			
			PickupParticles.SpawnParticleTrail(pickup.Trail, point, target, 0.75f);
			eventData.CollectDelay = 0.75f;
		}
	}
}
