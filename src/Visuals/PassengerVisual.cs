/*
 * Drives the on-screen body of one lift passenger. Setup finds a pooled model whose setup Name
 * matches the profile Id, picks its random animator clips and tints it. The owning gameplay code
 * then calls Walk, Run, Load, Enter, Leave and the other members each frame or on events, and
 * StateChanged turns each PassengerState into animator bools and triggers. Free movement goes
 * through Move, which moves the object along local x and passes the measured speed to the
 * animator; boarding and unloading use DOTween moves instead, and _direction sets both the travel
 * sign and the mirroring. Refresh fills the patience clock and HideHealthUI hides it. Destroy
 * kills all tweens, returns the model to the pool and destroys the object, and several members
 * return early once _isDestroyed is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.Helpers;
using Fox.Visuals;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Valdaro.Visuals
{
	public class PassengerVisual : FoxBase, IPassengerVisual, IGameComponent
	{
		public Transform Transform => transform;

		public float ActualSpeed => _actualSpeed;
		/// <summary>
		/// SeatOffset, Audio and most members below read _currentVisual, which only Setup or
		/// SetupForCelebration assign.
		/// </summary>
		public Vector3 SeatOffset => _currentVisual.SeatOffset;
		public Animator Animator => _animator;
		public bool IsLoading { get; private set; }
		/// <summary>
		/// _topMostRenderer is assigned only by Setup, not by SetupForCelebration.
		/// </summary>
		public Bounds Bounds => _topMostRenderer.bounds;
		public bool IsDestroyed => _isDestroyed;
		public AudioSourcePool Audio => _currentVisual.SourcePool;
		public IPassenger Passenger => _passenger;

		/// <summary>
		/// LocalPosition is relative to the parent, which AssignSeat sets to the seat, so this
		/// turns true once the body is within 0.005 units of the seat origin. Exit clears the seat,
		/// which makes it false again.
		/// </summary>
		public bool HasArrivedAtSeat
		{
			get
			{
				if (_currentSeat == null) return false;

				return Vector3.Distance(LocalPosition, Vector3.zero) < 0.005f;
			}
		}

		/// <summary>
		/// Expose the inherited Position and LocalPosition through the interface.
		/// </summary>
		Vector3 IPassengerVisual.Position => Position;
		Vector3 IPassengerVisual.LocalPosition => LocalPosition;

		[UsedImplicitly] [SerializeField] private Transform _visualTransform;
		[UsedImplicitly] [SerializeField] private Canvas _uiCanvas;
		[UsedImplicitly] [SerializeField] private Image _timeImage;
		[UsedImplicitly] [SerializeField] private Color _almostDeadFadeColor;
		[UsedImplicitly] [SerializeField] private GameObject _almostDeadGameObject;
		[UsedImplicitly] [SerializeField] private Image _deadMark;
		[UsedImplicitly] [SerializeField] private Image _deadBorder;
		[UsedImplicitly] [SerializeField] private Image _clockBorder;
		[UsedImplicitly] [SerializeField] private bool _showDebugStates;
		[UsedImplicitly] [SerializeField] private TextMeshProUGUI _stateLabel;
		/// <summary>
		/// Setup and SetupForCelebration match each entry's Name against the profile Id. The first
		/// match wins, and finding none throws.
		/// </summary>
		[UsedImplicitly] [SerializeField] private List<PassengerVisualSetup> _visualSetups;
		[UsedImplicitly] [SerializeField] private RendererHandler _monitoredRenderer;
		/// <summary>
		/// These name animator parameters and triggers, and each must match a parameter in the
		/// model's animator controller for the calls to take effect.
		/// </summary>
		private const string WalkAnimationSpeed = "WalkAnimationSpeed";
		private const string RunAnimationSpeed = "RunAnimationSpeed";
		private const string Dying = "Dying";
		private const string Idle = "Idle";
		private const string Running = "Running";
		private const string Riding = "Riding";
		private const string PanicTrigger = "Panic";
		private const string CelebrationTrigger = "Celebrate";
		private const string CelebrationAnimID = "celebrationAnimID";
		private const string DyingAnimID = "dyingAnimID";
		private const string LiftExitAnimID = "exitFromLiftAnimID";
		private const string IdleAnimID = "idleAnimID";
		private const string ExitTrigger = "Exit";
		private const string WalkNow = "WalkNow";
		private const string RunNow = "RunNow";
		private const string NeutralPose = "NeutralPose";
		private const string Standing = "Standing";
		private const string EnterTrigger = "Enter";
		private const string Mirror = "Mirror";
		private const string EnterState = "EnterState";
		private const string Turn = "Turn";
		private IPassengerProfile _profile;
		private PassengerVisualComponent _currentVisual;
		/// <summary>
		/// Sign of travel along x. It is compared with 1 and -1 for mirroring, and Exit and Leave
		/// set it to the negated platform direction.
		/// </summary>
		private int _direction;
		private bool _isDestroyed;
		private bool _dyingAnimationTriggered = false;
		private bool _angryTriggered = false;
		private IStageSession _session;
		private float _actualSpeed;
		/// <summary>
		/// Set from ActualSpeed on ReachedLift and reset to 0 on Waiting. Load uses it to time the
		/// walk to the seat.
		/// </summary>
		private float _speedWhenEnteringLift;
		/// <summary>
		/// Session time when Load ran. Enter measures curve progress from this value.
		/// </summary>
		private float _loadStartingTime;
		private EnterAnimationState _enterState = EnterAnimationState.EnterFromWalking;
		private Vector3 _loadingStartPosition;
		private PassengerAnimationData _currentAnimationData;
		private List<int> _idleStates;
		private Animator _animator;
		private List<Renderer> _tintRenderers;
		private Renderer _topMostRenderer;
		private bool _alertFaded;
		private Vector3 _clockBorderStartSize;
		/// <summary>
		/// Drawn once in Setup from [0.8, 1.2], so each passenger leaves at its own pace in Leave
		/// and Unload.
		/// </summary>
		private float _exitSpeedRandomValue;
		/// <summary>
		/// Drawn in Load for curve-driven entries, it scales how far into the lift the curve
		/// carries the passenger.
		/// </summary>
		private float _landingPositionRandomValue;
		private ISoundManager _soundManager;
		private AudioSource _passengerTimerExpiryAudioSource;
		private IPassenger _passenger;
		/// <summary>
		/// The clock's scale captured in Setup. WaitingStarted restores it after HideHealthUI has
		/// shrunk the clock to zero.
		/// </summary>
		private Vector3 _timerStartSize;
		private LiftSeat _currentSeat;

		private float Patience => _passenger.Patience;

		/// <summary>
		/// translation is this frame's distance before the session multiplier. For example, speed
		/// 2, deltaTime 0.02 and direction -1 give -0.04; with SpeedMultiplier 1.5 the object moves
		/// -0.06 and _actualSpeed is |-0.04/0.02|×1.5 = 3. The animator speeds are that value
		/// divided by the reference speeds, so the walk and run clips speed up with the actual
		/// speed.
		/// </summary>
		private void Move(float translation, float deltaTime)
		{
			_actualSpeed = Mathf.Abs(translation / deltaTime) * _session.SpeedMultiplier;
			transform.Translate(translation * _session.SpeedMultiplier, 0, 0);

			_animator.SetFloat(WalkAnimationSpeed, _actualSpeed
			                                       / _session.PassengerConstants.WalkSpeedReferenceValue);

			_animator.SetFloat(RunAnimationSpeed, _actualSpeed
			                                      / _session.PassengerConstants.RunSpeedReferenceValue);
		}

		/// <summary>
		/// Random.Range with int arguments excludes the upper bound, so any entry of _idleStates
		/// can be picked.
		/// </summary>
		public void RandomIdleState()
		{
			_animator.SetInteger(IdleAnimID, _idleStates[Random.Range(0, _idleStates.Count)]);
		}

		public void StartObjective(IObjectiveSession session)
		{
		}

		/// <summary>
		/// Freezes the animator and the tweens on both transforms, and stops the timer-expiry
		/// sound. Resume undoes only the animator and tween parts, so the sound does not restart.
		/// </summary>
		public void Pause()
		{
			if (IsDestroyed) return;

			_animator.speed = 0.0f;
			_visualTransform.DOPause();
			transform.DOPause();

			if (_passengerTimerExpiryAudioSource != null)
			{
				_passengerTimerExpiryAudioSource.Stop();
			}
		}

		public void Resume()
		{
			if (IsDestroyed) return;

			_animator.speed = 1.0f;
			_visualTransform.DOPlay();
			transform.DOPlay();
		}

		public void Revive(IReviveData data)
		{
		}

		/// <summary>
		/// A restart simply removes this visual through the normal Destroy path.
		/// </summary>
		public void Restart()
		{
			Destroy();
		}

		public void FinishObjective(IObjectiveCompletedData data)
		{
			_currentVisual?.SourcePool?.StopAll();
			HideHealthUI();
		}

		public void FinishStage(IStageCompletedData data)
		{
			_currentVisual?.SourcePool?.StopAll();
			HideHealthUI();
		}

		public void ObjectiveFailed(IObjectiveFailedData failedData)
		{
			if (IsDestroyed) return;

			// Passengers that are exiting or walking away keep animating off-screen unless they
			// are confused; every other passenger freezes in place.
			var keepMoving = _passenger.State == PassengerState.ExitingLift || _passenger.State == PassengerState.WalkingAway;

			if (!keepMoving || _passenger.IsConfused)
			{
				_animator.speed = 0.0f;
				_visualTransform.DOPause();
				transform.DOPause();
			}

			HideHealthUI();
			_currentVisual?.SourcePool?.StopAll();
		}

		/// <summary>
		/// Tweens on this object and on every child component are killed first, so none of them
		/// runs callbacks after the model has gone back to the pool. _isDestroyed is set before
		/// pooling, so a second call, for example from Hibernate's or Kill's completion callbacks,
		/// returns at once.
		/// </summary>
		public void Destroy()
		{
			if (IsDestroyed) return;

			transform.DOKill();

			foreach (var component in transform.GetComponentsInChildren<Component>())
			{
				component.DOKill();
			}

			_isDestroyed = true;
			_session.PoolHandler.AddInstanceToPool(_currentVisual);
			// This overload with an argument is Unity's Object.Destroy, not this method. It
			// removes the object at the end of the frame.
			Destroy(gameObject);
		}

		/// <summary>
		/// Must run before any other member. It stores the session and profile, builds the model,
		/// configures the animator and material, then applies the current state through
		/// StateChanged.
		/// </summary>
		public void Setup(IStageSession session, IPassenger passenger, IPlatform platform, int direction)
		{
			_passenger = passenger;
			_session = session;
			_profile = passenger.Profile;
			_direction = direction;
			_soundManager = this.GetSoundManager();
			_exitSpeedRandomValue = Random.Range(0.8f, 1.2f);

			// Captured before anything hides or shrinks the clock, so WaitingStarted can restore
			// it.
			_timerStartSize = _timeImage.transform.parent.localScale;

			var visualSetup = _visualSetups.FirstOrDefault(v => v.Name == _profile.Id);

			if (visualSetup == null)
			{
				throw new InvalidOperationException($"Could not find a matching prefab for {_profile.Id} ");
			}

			// The pooled model is parented under _visualTransform, so rotations of
			// _visualTransform turn the whole model.
			_currentVisual = _session.PoolHandler.GetInstance<PassengerVisualComponent>(visualSetup.Prefab, _visualTransform);

			if (_currentVisual == null)
			{
				throw new InvalidOperationException("Missing a VisualComponent on " + _profile.Id);
			}

			_idleStates = new List<int>();
			_idleStates = _currentVisual.AnimationSettings.IdleClips;
			_animator = _currentVisual.Animator;
			_tintRenderers = _currentVisual.TintRenderers;
			_topMostRenderer = _currentVisual.TopMostRenderer;

			// Exit, celebration and dying clips are fixed once per passenger. Each clip list needs
			// at least one entry, because an empty list makes the index 0 throw.
			_animator.SetInteger(LiftExitAnimID,
				_currentVisual.AnimationSettings.LiftExitClips[Random.Range(0, _currentVisual.AnimationSettings.LiftExitClips.Count)]);

			_animator.SetInteger(CelebrationAnimID,
				_currentVisual.AnimationSettings.CelebrationClips[Random.Range(0, _currentVisual.AnimationSettings.CelebrationClips.Count)]);

			_animator.SetInteger(DyingAnimID,
				_currentVisual.AnimationSettings.DyingClips[Random.Range(0, _currentVisual.AnimationSettings.DyingClips.Count)]);

			// A single new material, copied from the first tint renderer, is shared by all tint
			// renderers. It takes the profile colour only when the model uses tint, and white
			// otherwise.
			var tintMaterial = new Material(_tintRenderers.First().material)
			{
				color = _currentVisual.UseTint ? _profile.BaseColor : Color.white,
				mainTexture = _currentVisual.Texture
			};

			foreach (var prop in _currentVisual.Props)
			{
				prop.SetActive(true);
			}

			foreach (var tintRenderer in _tintRenderers)
			{
				tintRenderer.material = tintMaterial;
			}


			// The clock stays hidden until WaitingStarted shows it.
			_timeImage.transform.parent.gameObject.SetActive(false);
			_animator.SetBool(Mirror, _direction == 1);
			// LookRotation of right × -direction faces the model against its travel axis; for
			// example, direction 1 gives a forward of (-1, 0, 0). Mirror is set for direction 1 to
			// match.
			_visualTransform.rotation = Quaternion.LookRotation(Vector3.right * -_direction);
			// Passing the same state as old and new applies that state's animator setup to the
			// fresh model.
			StateChanged(passenger.State, passenger.State);
			name = passenger.ToString();
			_timeImage.color = _profile.BaseColor;
			_clockBorderStartSize = _clockBorder.transform.localScale;
			_stateLabel.gameObject.SetActive(_showDebugStates);
		}

		/// <summary>
		/// A lighter path for an end-of-stage crowd. It instantiates the model directly rather than
		/// from the pool and leaves _passenger, _direction and _topMostRenderer unassigned, so
		/// members that read them need Setup instead.
		/// </summary>
		public void SetupForCelebration(IStageSession stageSession, IPassengerProfile profile, AudioMixerGroup endSectionGroup)
		{
			_session = stageSession;
			_profile = profile;

			var visualSetup = _visualSetups.FirstOrDefault(v => v.Name == profile.Id);

			if (visualSetup == null)
			{
				throw new InvalidOperationException($"Could not find a matching prefab for {_profile.Id} ");
			}

			var instance = Instantiate(visualSetup.Prefab, _visualTransform);

			_currentVisual = instance.GetComponent<PassengerVisualComponent>();

			if (_currentVisual == null)
			{
				throw new InvalidOperationException("Missing a VisualComponent on " + _profile.Id);
			}

			_animator = _currentVisual.Animator;

			_animator.SetInteger(CelebrationAnimID,
				_currentVisual.AnimationSettings.CelebrationClips[Random.Range(0, _currentVisual.AnimationSettings.CelebrationClips.Count)]);

			_tintRenderers = _currentVisual.TintRenderers;

			var tintMaterial = new Material(_tintRenderers.First().material)
			{
				color = _currentVisual.UseTint ? _profile.BaseColor : Color.white,
				mainTexture = _currentVisual.Texture
			};

			foreach (var prop in _currentVisual.Props)
			{
				prop.SetActive(true);
			}

			foreach (var tintRenderer in _tintRenderers)
			{
				tintRenderer.material = tintMaterial;
			}

			_animator.ResetTrigger(CelebrationTrigger);

			// A random delay of 0 to 2 s and an animator speed of 0.9 to 1.1 keep several
			// celebrating passengers from moving in lockstep.
			var delay = Random.Range(0.0f, 2f);
			var speed = Random.Range(0.9f, 1.1f);
			_animator.speed = speed;

			Delay(delay, () => _animator.SetTrigger(CelebrationTrigger));

			if (_currentVisual.SourcePool != null)
			{
				_currentVisual.SourcePool.SetMixerGroup(endSectionGroup);
			}
		}

		public void Refresh(float deltaTime, PassengerState state, float elapsed)
		{
			// For example, Patience 10, PanicTime 2 and elapsed 6 give 1 - 6/8 = 0.25. At elapsed
			// 7 the result is 0.125, below 0.15, which starts the alert. Image.fillAmount clamps
			// values outside 0..1.
			var progress = 1f - (elapsed / (Patience - _session.PassengerConstants.PanicTime));

			if (_timeImage == null) return;

			_timeImage.fillAmount = progress;

			// _alertFaded is only ever set to true, so the sound and colour fade happen at most
			// once per instance.
			if (!(progress < 0.15f) || _alertFaded)
			{
				return;
			}

			if (_session.CurrentObjective.Objective.UsePatience)
			{
				// Pans the sound from the passenger's viewport x, remapped from 0..1 onto
				// -0.8..0.8.
				var pan = _session.GameCamera.Camera.WorldToViewportPoint(transform.position)
					.x.RemapValue(0, 1, -0.8f, 0.8f, false, true);

				_passengerTimerExpiryAudioSource =
					_soundManager.PlayClipWithPan("PassengerTimerExpiry", pan);
			}

			_clockBorder.DOColor(_almostDeadFadeColor, 0.7f);
			_timeImage.DOColor(_almostDeadFadeColor, 0.7f);
			_alertFaded = true;
		}

		/// <summary>
		/// Showing _almostDeadGameObject is what makes later calls return early. The Dying trigger
		/// has its own flag, so it fires once even when debug states skip the UI swap.
		/// </summary>
		public void Panic(float remaingTime)
		{
			if (_almostDeadGameObject.activeSelf) return;

			if (!_dyingAnimationTriggered)
			{
				_animator.SetTrigger(Dying);
				_dyingAnimationTriggered = true;
			}

			if (_showDebugStates) return;

			_timeImage.transform.parent.gameObject.SetActive(false);

			_almostDeadGameObject.SetActive(true);
			_almostDeadGameObject.transform.DOPunchScale(new Vector3(0.15f, 0.15f, 1f), 0.5f, 4);
		}

		public void ClosePassengerInPanic(IPassenger panicingPassenger)
		{
			// Kill deactivates _visualTransform, which holds the model, so passengers that have
			// already exploded ignore reactions to their neighbours.
			if (_animator.transform.parent.gameObject.activeSelf)
			{
				_animator.SetTrigger(PanicTrigger);
			}
		}

		public void ClosePassengerDied(IPassenger dyingPassenger)
		{
			if (_animator.transform.parent.gameObject.activeSelf)
			{
				_animator.SetTrigger(WalkNow);
			}
		}

		public void TurnAndEnqueue(IPlatform platform)
		{
			_direction = platform.Direction;
		}

		/// <summary>
		/// Passengers that are exiting or walking away are left alone. Below the top floor the
		/// visual is removed at once; on the top floor it turns, runs off-screen and then destroys
		/// itself.
		/// </summary>
		public void Hibernate()
		{
			if (_isDestroyed ||
				_passenger.State == PassengerState.ExitingLift ||
				_passenger.State == PassengerState.WalkingAway) return;

			if (!_passenger.Platform.IsTopFloor)
			{
				Destroy();
				return;
			}

			var rot = Quaternion.LookRotation(Vector3.right * _direction, Vector3.up);
			_visualTransform.DORotate(rot.eulerAngles, 0.2f).SetEase(Ease.OutBack);
			_animator.SetTrigger(NeutralPose);
			_animator.SetBool(Running, true);
			_animator.SetTrigger(RunNow);
			_animator.SetBool(Mirror, _direction == -1);
			_animator.SetFloat("Offset", _direction == -1 ? 0.5f : 0f);

			// For example, OutsideViewDistance 8 and local x 3 give a distance of 5 and a duration
			// of 7.5 s. The distance is clamped to at least 1, so the duration is never under 1.5
			// s.
			var destinationDistance = _session.GameCamera.OutsideViewDistance
			                          - transform.localPosition.x;

			if (destinationDistance < 1)
			{
				destinationDistance = 1f;
			}

			var duration = destinationDistance * 1.5f;
			// The world-x target lies 2 units past the view edge on the far side, for example -10
			// when the direction is 1 and the distance is 8.
			transform.DOMoveX(-_direction * _session.GameCamera.OutsideViewDistance - _direction * 2,
				duration).OnComplete(Destroy);
		}

		/// <summary>
		/// After reparenting, moving to Vector3.zero in local space, as Load does, means moving to
		/// the seat origin.
		/// </summary>
		public void AssignSeat(LiftSeat liftSeat)
		{
			_currentSeat = liftSeat;
			transform.parent = liftSeat.Transform;
		}

		public void Walk(float deltaTime, IPassenger passengerInFront)
		{
			// Speed is capped at the slower passenger in front, so a follower never closes in on
			// it. For example, speeds 2 and 1.5 give 1.5.
			var speed = _profile.WalkSpeed;

			if (passengerInFront != null)
			{
				speed = Mathf.Min(speed, passengerInFront.Profile.WalkSpeed);
			}

			var translation = speed * deltaTime * _direction;
			Move(translation, deltaTime);
		}

		public void Run(float deltaTime, IPassenger passengerInFront)
		{
			var speed = _profile.RunSpeed;

			if (passengerInFront != null)
			{
				speed = Mathf.Min(speed, passengerInFront.Profile.RunSpeed);
			}

			var translation = speed * deltaTime * _direction;

			Move(translation, deltaTime);
		}

		public void PrepareForBoarding(float deltaTime, bool reachedPlatformEnd)
		{
			// Runs at full run speed until the platform end is reached, then stands still.
			if (reachedPlatformEnd) return;

			var translation = _profile.RunSpeed * deltaTime * _direction;
			Move(translation, deltaTime);
		}

		public void UnsuccessfulBoarding(ILift lift)
		{
		}

		private void HideHealthUI()
		{
			// The sound is stopped even on a destroyed visual. Both UI pieces then shrink to zero
			// over 0.3 s and are deactivated, and WaitingStarted or TurnAndEnqueue restore their
			// scale.
			if (_passengerTimerExpiryAudioSource != null)
			{
				_passengerTimerExpiryAudioSource.Stop();
			}

			if (IsDestroyed) return;

			_almostDeadGameObject.transform.DOScale(new Vector3(0.0f, 0.0f, 0.0f), 0.3f).SetEase(Ease.InBack).OnComplete(() => { _almostDeadGameObject.SetActive(false); });
			_timeImage.transform.parent.transform.DOScale(new Vector3(0.0f, 0.0f, 0.0f), 0.3f).SetEase(Ease.InBack)
				.OnComplete(() => { _timeImage.transform.parent.gameObject.SetActive(false); });
		}

		public void Load()
		{
			_loadingStartPosition = LocalPosition;
			HideHealthUI();
			// The animator's Standing and Running bools choose the entry animation: Standing means
			// from standing, Running without Standing means from running, and neither means from
			// walking.
			_enterState = EnterAnimationState.EnterFromStanding; //Waiting Default
			if (!_animator.GetBool(Standing))
			{
				_enterState = _animator.GetBool(Running) ? EnterAnimationState.EnterFromRunning : EnterAnimationState.EnterFromWalking;
			}

			var localPosition = transform.localPosition.x;
			var absLocalPosition = Mathf.Abs(localPosition);
			var currentSpeed = _speedWhenEnteringLift;

			// A near-zero entry speed, such as the 0 set on Waiting, falls back to 1. For example,
			// local x -1.2 then gives a walkTime of 1.2 s.
			if (Math.Abs(currentSpeed) < 0.01f)
			{
				currentSpeed = 1f;
			}

			var walkTime = absLocalPosition / currentSpeed;

			_loadStartingTime = _session.ElapsedTime;

			IsLoading = true;

			// First throws if the model's library has no setup for the chosen entry state.
			var animationSetup = _currentVisual.AnimationLibrary.Setups
				.First(s => s.Animation == _enterState);

			var clips = new List<int>();

			// The integer values 1, 0 and 2 must match the EnterState conditions in the
			// controller.
			switch (_enterState)
			{
				case EnterAnimationState.EnterFromStanding:
					_animator.SetInteger(EnterState, 1);
					clips = _currentVisual.AnimationSettings.EnterFromStandingClips;
					break;
				case EnterAnimationState.EnterFromRunning:
					_animator.SetInteger(EnterState, 0);
					clips = _currentVisual.AnimationSettings.EnterFromRunningClips;
					break;
				case EnterAnimationState.EnterFromWalking:
					_animator.SetInteger(EnterState, 2);
					clips = _currentVisual.AnimationSettings.EnterFromWalkingClips;
					break;
				default: throw new InvalidOperationException("EnterState not found: " + _enterState);
			}

			// The Tutorial stage always uses animation number 10; other stages pick one from the
			// matching clip list. In both cases First throws if the library lacks that number.
			if (_session.Stage.Id == "Tutorial")
			{
				_currentAnimationData = animationSetup.Animations.First(s => s.AnimationNumber == 10);
				_animator.SetInteger(animationSetup.RandomIndexName, 10);
			}
			else
			{
				var random = clips[Random.Range(0, clips.Count)];
				_currentAnimationData = animationSetup.Animations.First(s => s.AnimationNumber == random);
				_animator.SetInteger(animationSetup.RandomIndexName, random);
			}

			_animator.SetTrigger(EnterTrigger);

			if (_currentAnimationData == null)
			{
				throw new InvalidOperationException("No animation data found for: " + animationSetup.Animation);
			}

			switch (_currentAnimationData.Type)
			{
				// Enter moves the passenger along the curve during BoardingDelay. A linear tween
				// then starts 0.2 s after that delay and finishes the move to the seat origin.
				case EnterAnimationType.ControlledByCurve:
					_animator.SetFloat(WalkAnimationSpeed, ActualSpeed
					                                       / _session.PassengerConstants.WalkSpeedReferenceValue);

					_landingPositionRandomValue = Random.Range(0.8f, 1.2f);
					// For example, x 1.5, CurrentDistance 1 and a random value of 1.1 give 0.4. At
					// speed 2 the duration is |0.4/2×2| = 0.4, which the clamp below raises to
					// 0.5.
					var walkBackDistance = Mathf.Abs(transform.localPosition.x)
					                       - _currentAnimationData.CurrentDistance * _landingPositionRandomValue;

					var duration = Mathf.Abs(walkBackDistance / currentSpeed * 2);

					if (duration < 0.5)
					{
						duration = 0.5f;
					}

					transform.DOLocalMove(Vector3.zero, duration).SetEase(Ease.Linear)
						.SetDelay(_currentAnimationData.BoardingDelay + 0.2f).OnStart(
							() =>
							{
								// Models that face the camera turn front-on when less than 0.1 is
								// left. When the curve has carried them past the seat, so the
								// value is negative, they instead turn 45° in the travel
								// direction.
								if (!_currentVisual.FaceCameraInLift) return;

								if (Mathf.Abs(walkBackDistance) < 0.1)
								{
									_visualTransform.DORotate(new Vector3(0.0f, 0, 0.0f),
										0.3f).SetEase(Ease.OutBack);

									return;
								}
								
								if (walkBackDistance < 0)
								{
									_visualTransform.DORotate(
										new Vector3(0.0f, _visualTransform.eulerAngles.y + 45 * _direction, 0.0f),
										0.25f).SetEase(Ease.Linear);
								}
								
								return;
							});
					break;
				case EnterAnimationType.ControlledByTween:
					// Here a single linear tween over walkTime does the whole move, and IsLoading
					// ends after BoardingDelay.
					_animator.SetBool(Running, false);
					_animator.SetFloat(WalkAnimationSpeed, ActualSpeed
					                                       / _session.PassengerConstants.WalkSpeedReferenceValue);

					transform.DOLocalMove(Vector3.zero, walkTime).SetEase(Ease.Linear);

					Delay(_currentAnimationData.BoardingDelay, () => IsLoading = false);

					break;
				default:
					throw new InvalidOperationException("Enter Animation Type not found: " + _currentAnimationData.Type);
			}
		}

		/// <summary>
		/// Called per frame while entering. For curve entries, t is the time since Load divided by
		/// BoardingDelay; for example, delay 0.5 and 0.25 s elapsed give t 0.5.
		/// </summary>
		public void Enter(float deltaTime)
		{
			switch (_currentAnimationData.Type)
			{
				case EnterAnimationType.ControlledByCurve:
					_actualSpeed = Math.Abs(
						_profile.WalkSpeed * _session.SpeedMultiplier);

					_animator.SetFloat(WalkAnimationSpeed, ActualSpeed
					                                       / _session.PassengerConstants.WalkSpeedReferenceValue);

					_animator.SetBool(Running, false);

					var timeSinceLoad = _session.ElapsedTime - _loadStartingTime;

					var t = timeSinceLoad / _currentAnimationData.BoardingDelay;

					var enterTime = _currentAnimationData.CurrentCurve.Evaluate(t);

					// Once the curve reaches 1, the position updates stop and the tween set up in
					// Load takes over.
					if (enterTime >= 1f) return;

					LocalPosition = Vector3.Lerp(_loadingStartPosition,
						new Vector3(
							_loadingStartPosition.x + _direction *
							_currentAnimationData.CurrentDistance * _landingPositionRandomValue, 0f,
							_loadingStartPosition.z),
						enterTime);

					// IsLoading is released early, after 20% of the curve.
					if (enterTime > 0.2f)
					{
						IsLoading = false;
					}

					break;
				case EnterAnimationType.ControlledByTween:
					_actualSpeed = Math.Abs(
						_profile.WalkSpeed * _session.SpeedMultiplier);

					_animator.SetFloat(WalkAnimationSpeed, ActualSpeed
					                                       / _session.PassengerConstants.WalkSpeedReferenceValue);
					break;
				default:
					throw new InvalidOperationException("Enter Animation Type not found: " + _currentAnimationData.Type);
			}
		}

		public void Exit(float deltaTime, IPlatform platform)
		{
			// Clearing the seat makes HasArrivedAtSeat false. The direction flips to run away from
			// the platform.
			_currentSeat = null;
			_direction = -platform.Direction;
		}
		
		public void Leave(float deltaTime, IPlatform platform)
		{
			if (_isDestroyed) return;

			_direction = -platform.Direction;
			var translation =
				_profile.RunSpeed
				* _session.PassengerConstants.ExitSpeedMultiplier
				* deltaTime * -platform.Direction * _exitSpeedRandomValue;

			Move(translation, deltaTime);

			// The clip volume fades as the passenger moves out, remapped from 1.42..5 in |x| onto
			// the model's last specified volume down to 0.
			var clipsVolumeMultiplier = Mathf.Abs(Position.x)
				.RemapValue(1.42f, 5f, _currentVisual.Clips.LastSpecifiedVolume, 0, false, true);

			_currentVisual.SourcePool?.SetVolumeMultiplier(clipsVolumeMultiplier);

			// Confused passengers are not removed while the objective is still running.
			if (_passenger.IsConfused && _session.CurrentObjective.IsActiveAndRunning) return;
			
			var shouldDestroy = Mathf.Abs(Position.x) > _session.GameCamera.OutsideViewDistance + 1f;

			if (shouldDestroy)
			{
				Destroy();
			}
		}
		
		/// <summary>
		/// Replaces the model with death particles and an explosion sound. It hides the model and
		/// the alert at once, and after 2 s it removes both the particles and this visual.
		/// </summary>
		public void Kill()
		{
			if (_passengerTimerExpiryAudioSource != null)
			{
				_passengerTimerExpiryAudioSource.Stop();
			}

			var deathGo = Instantiate(_currentVisual.DeathParticles,
				_currentVisual.transform.position, _currentVisual.transform.rotation, Transform);

			var particleRendererComponents = deathGo.GetComponentsInChildren<ParticleSystemRenderer>();

			foreach (var particleRenderer in particleRendererComponents)
			{
				if (particleRenderer.name.StartsWith("Flying"))
				{
					// For renderers whose name starts with Flying, only the y component of
					// _visualTransform's local rotation quaternion is copied in; x, z and w stay
					// as they were.
					particleRenderer.transform.localRotation =
						new Quaternion(particleRenderer.transform.localRotation.x, _visualTransform.localRotation.y,
							particleRenderer.transform.localRotation.z,
							particleRenderer.transform.localRotation.w);
				}
			}

			// Dropping the last character gives "Explode". Every clip whose key contains that text
			// is a candidate, and one is played at random.
			var explode = "Explode1".Remove("Explode1".Length - 1);

			var explodeClipSet = _currentVisual.Clips
				.Where(c => c.Key.Contains(explode))
				.Select(c => c.Value);

			if (explodeClipSet.Count() > 0)
			{
				var pan = _session.GameCamera.Camera.WorldToViewportPoint(transform.position)
					.x.RemapValue(0, 1, -0.8f, 0.8f, false, true);

				_soundManager.PlayClipWithPan(explodeClipSet.GetRandomElement(), pan);
			}

			_visualTransform.gameObject.SetActive(false);
			_almostDeadGameObject.transform.DOScale(new Vector3(0.0f, 0.0f, 0.0f), 0.3f)
				.SetEase(Ease.InBack).OnComplete(() => { _almostDeadGameObject.SetActive(false); });

			Delay(2, () =>
			{
				Destroy(deathGo);
				Destroy();
			});
		}

		/// <summary>
		/// Reparents to the platform and kills tweens still running, such as the move to the seat.
		/// It then runs to just past SafeEndOfPlatform at a random depth.
		/// </summary>
		public void Unload(IPlatform platform)
		{
			Transform.parent = platform.Transform;
			transform.DOKill();
			var endPosition = transform.localPosition;
			endPosition.z = Random.Range(-0.25f, 0.45f) * _direction;
			endPosition.x = platform.SafeEndOfPlatform + 0.05f;

			var walkDistance = Mathf.Abs(endPosition.x - transform.localPosition.x);

			// For example, RunSpeed 3, ExitSpeedMultiplier 1.2, random value 1 and SpeedMultiplier
			// 1 give 3.6. Over a distance of 1.8 that is a 0.5 s move, starting after 0.15 s.
			var currentSpeed = _profile.RunSpeed * (_session.PassengerConstants.ExitSpeedMultiplier * _exitSpeedRandomValue) * _session.SpeedMultiplier;
			var walkTime = walkDistance / currentSpeed;
			transform.DOLocalMove(endPosition, walkTime).SetEase(Ease.Linear).SetDelay(0.15f);
			_animator.SetFloat(RunAnimationSpeed, currentSpeed
			                                      / _session.PassengerConstants.RunSpeedReferenceValue);
		}

		/// <summary>
		/// Undoes HideHealthUI's shrink and the alert colour, then pops the clock in with a punch.
		/// It is skipped entirely while debug states are shown.
		/// </summary>
		public void WaitingStarted()
		{
			if (_showDebugStates) return;
			_almostDeadGameObject.transform.localScale = Vector3.one;
			_timeImage.transform.parent.localScale = _timerStartSize;
			_clockBorder.color = Color.white;
			_timeImage.color = _profile.BaseColor;

			_timeImage.transform.parent.gameObject.SetActive(true);

			_timeImage.transform.parent.transform.DOPunchScale(new Vector3(0.05f, 0.05f, 1f), 0.5f, 4);
		}

		/// <summary>
		/// Every handled state ends by showing the canvas according to UsePatience and zeroing
		/// _actualSpeed. A state not handled here throws.
		/// </summary>
		public void StateChanged(PassengerState newState, PassengerState oldState)
		{
			switch (newState)
			{
				case PassengerState.Inactive:
					break;
				case PassengerState.Walking:
					_currentVisual.RunningParticles.SetActive(false);
					_animator.SetBool(Running, false);
					_animator.SetBool(Standing, false);

					break;
				case PassengerState.Running:

					// A passenger leaving the queue first walks instead of running.
					if (oldState == PassengerState.Queued)
					{
						_animator.SetTrigger(WalkNow);
						_animator.SetBool(Running, false);
						_animator.SetBool(Standing, false);
					}
					else
					{
						_animator.SetBool(Running, true);
						_animator.SetBool(Standing, false);
						_currentVisual.RunningParticles.SetActive(true);
					}

					break;

				case PassengerState.Queued:

					_animator.SetBool(Standing, true);
					_animator.SetBool(Running, false);
					_animator.SetTrigger(Idle);
					break;

				case PassengerState.Waiting:
					// Zeroing the speed makes Load fall back to its minimum speed of 1.
					_speedWhenEnteringLift = 0f;
					_animator.SetBool(Standing, true);
					_animator.SetBool(Running, false);
					_animator.SetTrigger(Idle);
					break;

				case PassengerState.Dying:
					break;

				case PassengerState.ExitingLift:

					// The passenger turns to run away from the lift. The Exit trigger fires after
					// a random 0 to 0.75 s unless the passenger is confused, and only if the
					// animator's object is still active.
					_visualTransform.DOKill();
					var exitRot = Quaternion.LookRotation(Vector3.right * -_direction, Vector3.up);
					_animator.SetBool(Running, true);
					_animator.SetBool(Standing, false);
					MirrorDelayed(RunNow, 0.1f);

					_visualTransform.DOKill();
					_visualTransform.DORotate(exitRot.eulerAngles, 0.2f).SetEase(Ease.OutBack).OnComplete(
						() =>
						{
							if (!_passenger.IsConfused)
							{
								DOVirtual.DelayedCall(Random.Range(0.0f, 0.75f), () =>
								{
									if (_animator.gameObject.activeSelf)
									{
										_animator.SetTrigger(ExitTrigger);
									}
								});
							}
						});


					break;

				case PassengerState.EnteringLift:
					_currentVisual.RunningParticles.SetActive(false);
					break;

				case PassengerState.RidingLift:

					if (_currentVisual.FaceCameraInLift)
					{
						_visualTransform.DORotate(new Vector3(0.0f, 0, 0.0f),
							0.3f).SetEase(Ease.OutBack);
					}


					_animator.SetBool(Standing, true);
					_animator.SetTrigger(Riding);
					break;

				case PassengerState.WalkingAway:
					var outRot = Quaternion.LookRotation(Vector3.right * -_direction, Vector3.up);
					_visualTransform.DORotate(outRot.eulerAngles, 0.2f).SetEase(Ease.OutBack);
					_animator.SetBool(Mirror, _direction == 1);
					_animator.SetFloat("Offset", _direction == 1 ? 0.5f : 0f);
					break;

				case PassengerState.PrepareForBoarding:
					break;

				case PassengerState.ReachedLift:
					// This runs before _actualSpeed is zeroed at the end of this method, so it
					// captures the arrival speed.
					_speedWhenEnteringLift = ActualSpeed;
					break;
				case PassengerState.Celebrating:
					// Stops any remaining movement or turning before the passenger idles and then
					// celebrates after a random delay.
					transform.DOKill();
					_visualTransform.DOKill();
					_animator.SetTrigger(Idle);
					Delay(Random.Range(0.0f, 0.7f), () => { _animator.SetTrigger(CelebrationTrigger); });
					break;
				case PassengerState.TurnAndEnqueue:
					// Restores the alert and clock scale and colours that HideHealthUI and Refresh
					// changed.
					_almostDeadGameObject.transform.localScale = Vector3.one;
					_clockBorder.transform.localScale = _clockBorderStartSize;
					_clockBorder.color = Color.white;
					_timeImage.color = _profile.BaseColor;
					var enqueueRot = Quaternion.LookRotation(Vector3.right * -_direction, Vector3.up);
					MirrorDelayed(RunNow, 0.1f);
					_visualTransform.DOLocalRotate(enqueueRot.eulerAngles, 0.2f)
						.SetEase(Ease.OutBack).OnComplete(() => { });

					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
			}

			
			_uiCanvas.gameObject.SetActive(_session.CurrentObjective.Objective.UsePatience);
			
			// Move, Enter and the speed set in Load refresh this value again after it is zeroed.
			_actualSpeed = 0;
		}

		/// <summary>
		/// The neutral pose is set first. After the delay, the target trigger and the mirroring
		/// read _direction as it is then, so a direction change within the delay is picked up.
		/// </summary>
		private void MirrorDelayed(string targetTrigger, float delay = 0.1f)
		{
			_animator.SetTrigger(NeutralPose);

			Delay(delay, () =>
			{
				_animator.SetTrigger(targetTrigger);
				_animator.SetBool(Mirror, _direction == 1);
				_animator.SetFloat("Offset", _direction == 1 ? 0.5f : 0f);
			});
		}
	}
}
