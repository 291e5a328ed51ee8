/*
 * Displays the daily bonus coin amount with a delayed fade-in and punch, and on Remove fades out,
 * plays end particles, shrinks the first child and, two seconds later, raises DailyGiftCoinRemoved
 * before destroying itself.
 */
using System;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using TMPro;
using UnityEngine;

namespace Valdaro.UI
{
	public class DailyGiftCoin : FoxBase
	{
		[UsedImplicitly]
		[SerializeField]
		private TextMeshProUGUI _label;
		[UsedImplicitly]
		[SerializeField]
		private GameObject _endParticles;

		public TextMeshProUGUI Label { get { return _label; } }

		public event Action DailyGiftCoinRemoved;

		[UsedImplicitly]
		public void Init()
		{
			_label.text = string.Format("{0} {1}", ContentManager.GameConstants.DailyBonusCoins, ScriptLocalization.CoinStore.Coins);
			_label.DOFade(1f, 0.5f).SetDelay(1f).OnComplete(() =>
			{
				_label.transform.DOPunchScale(Vector3.one * 0.3f, 0.45f, 10, 1f).SetEase(Ease.OutBack);
			});
		}

		public void Remove()
		{
			_label.DOFade(0f, 0.3f);

			// Reparented to this object and moved last so the particles draw above its other
			// children.
			_endParticles.transform.SetParent(transform);
			_endParticles.transform.SetAsLastSibling();
			_endParticles.SetActive(true);
			transform.GetChild(0).DOScale(0f, 0.5f);
			Delay(2f, DestroyObject);
		}

		private void DestroyObject()
		{
			DailyGiftCoinRemoved.SafeInvoke();
			Destroy(gameObject);
		}
	}
}
