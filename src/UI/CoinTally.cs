/*
 * Shows the coin balance in a label whose background widens with the number of characters. Awake
 * picks the layout setup matching the serialized tally type, caches sizes and the label color,
 * subscribes to balance changes and registers the coin icon with TrailManager; OnDestroy undoes
 * both. Balance changes and SetManualDisplayValue pulse the icon, tint the label on gains and
 * count the text from the old value to the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EasingType = DG.Tweening.Ease;

namespace Valdaro.UI
{
	public class CoinTally : FoxBase
	{
		[UsedImplicitlyAttribute]
		[SerializeField]
		private CoinTallyType _coinTallyType;
		[UsedImplicitlyAttribute]
		[SerializeField]
		private TextMeshProUGUI _label;
		[UsedImplicitlyAttribute]
		[SerializeField]
		private Color _color;
		[UsedImplicitlyAttribute]
		[SerializeField]
		private GameObject _addImage;
		[UsedImplicitlyAttribute]
		[SerializeField]
		private List<CoinTallySetup> _coinTallySetups;
		[UsedImplicitlyAttribute]
		[SerializeField]
		private Transform _coinIcon;

		private ICoinManager _coinManager;
		private RectTransform _coinTallyRect;
		private float _coinTallyStartSize;
		private CoinTallySetup _currentCoinTallySetup;
		private Color _startColor;

		#region LifeCycle

		private void Awake()
		{
			_coinManager = this.GetCoinManager();

			// One setup entry per type is expected; a missing one stops Awake with an exception,
			// and with duplicates the first wins.
			_currentCoinTallySetup = _coinTallySetups.FirstOrDefault(v => v.CoinTallyType == _coinTallyType);
			if (_currentCoinTallySetup == null)
			{
				throw new InvalidOperationException($"Coin Tally setup for {_coinTallyType} not found");
			}

			if (_coinTallyType == CoinTallyType.NoAddCoinsButton)
			{
				_addImage.SetActive(false);
			}

			_coinManager.BalanceChanged += CoinBalanceChanged;

			_coinTallyRect = _label.transform.parent.GetComponent<RectTransform>();
			_coinTallyStartSize = _currentCoinTallySetup.Size.x;

			_startColor = _label.color;

			if (_coinIcon != null)
			{
				TrailManager.RegisterCoinTallyTransform(_coinIcon);
			}
		}

		private void OnEnable()
		{
			// OnEnable snaps the text to the current balance without animating, since changes
			// while inactive are skipped.
			SetCoinTallyValue(_coinManager.CurrentBalance);

			if (_currentCoinTallySetup.Button != null)
			{
				_currentCoinTallySetup.Button.SafeAddListenerWithTap(() =>
				{
					this.GetSoundManager().PlayClip("CoinStoreOpen");
					this.GetScreenManager().ShowScreenNoAudio<CoinStorePanel>();
				});
			}
		}

		#endregion

		private void SetCoinTallyValue(int value)
		{
			_label.text = string.Format("{0:n0}", value).Replace("\u00A0", ",");
			// Width grows by Spacing per character after the first: with start size 100 and
			// spacing 10, a balance of 12345 shows as 12,345 and the box becomes 100 + 5 × 10 =
			// 150.
			_coinTallyRect.sizeDelta = new Vector2(_coinTallyStartSize + (_label.text.Length - 1) * _currentCoinTallySetup.Spacing, _coinTallyRect.sizeDelta.y);
			_label.margin = new Vector4(0, 0, _currentCoinTallySetup.Margin, 0);
		}

		public void UpdateRectSize()
		{
			// Uses whatever text the label holds at that moment, without reformatting a value.
			_coinTallyRect.sizeDelta = new Vector2(_coinTallyStartSize + (_label.text.Length - 1) * _currentCoinTallySetup.Spacing, _coinTallyRect.sizeDelta.y);
			_label.margin = new Vector4(0, 0, _currentCoinTallySetup.Margin, 0);
		}

		public void SetManualDisplayValue(int offset, float delay)
		{
			// Shows the balance minus offset and counts up to it: balance 500 with offset 50
			// starts at 450 and animates to 500 after delay.
			int oldValue = _coinManager.CurrentBalance - offset;
			SetCoinTallyValue(oldValue);

			AnimateCoinBalance(oldValue, _coinManager.CurrentBalance, delay);
		}

		private void CoinBalanceChanged(CoinBalanceChangedData data)
		{
			float delay = 0;
			AnimateCoinBalance(data.OldBalance, data.NewBalance, delay);
		}

		private void AnimateCoinBalance(int oldValue, int newValue, float initialDelay)
		{
			// An inactive tally skips the animation; OnEnable resyncs the text later.
			if (!gameObject.active)
			{
				return;
			}

			// The icon tweened is the first child of the label's parent, not necessarily
			// _coinIcon.
			Transform coinIcon = _label.transform.parent.GetChild(0);

			coinIcon.DOScale(Vector3.one * 1.3f, 0.4f).SetEase(EasingType.OutSine).SetDelay(initialDelay).OnComplete(() =>
			{
				coinIcon.DOScale(Vector3.one, 0.4f).SetEase(EasingType.InSine);
			});
			// Only gains flash the highlight color; the color returns to the start color when the
			// count finishes.
			if (newValue > oldValue)
			{
				_label.DOColor(_color, 0.25f).SetDelay(initialDelay);
			}

			_label.CountLabelToValue(oldValue, newValue, 1f, initialDelay, true, true, string.Empty, string.Empty, () =>
			{
				_label.DOColor(_startColor, 0.25f);
			});
		}

		private void OnDestroy()
		{
			_label.color = _startColor;

			if (_coinManager != null)
			{
				// Unsubscribing keeps the coin manager from calling into a destroyed tally.
				_coinManager.BalanceChanged -= CoinBalanceChanged;
			}

			TrailManager.DeregisterCoinTallyTransform(_coinIcon);
		}

		public enum CoinTallyType
		{
			WithAddCoinsButton,
			NoAddCoinsButton
		}

		[Serializable]
		public class CoinTallySetup
		{
			[UsedImplicitlyAttribute]
			[SerializeField]
			private string _name;
			[UsedImplicitlyAttribute]
			[SerializeField]
			private CoinTallyType _coinTallyType;
			[UsedImplicitlyAttribute]
			[SerializeField]
			private Vector2 _size;
			[UsedImplicitlyAttribute]
			[SerializeField]
			private float _margin;
			[UsedImplicitlyAttribute]
			[SerializeField]
			private float _spacing;
			[UsedImplicitlyAttribute]
			[SerializeField]
			private Button _button;

			public CoinTallyType CoinTallyType { get { return _coinTallyType; } }
			public Vector2 Size { get { return _size; } }
			public float Margin { get { return _margin; } }
			public float Spacing { get { return _spacing; } }
			public Button Button { get { return _button; } }
		}
	}
}
