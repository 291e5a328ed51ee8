/*
 * A pooled slot whose fill image shows whether it is filled. Pooling hides the whole group and the
 * fill, and resuming shows the group again. Show optionally fades the fill in after a delay, and
 * Reset returns the slot to a white, empty, hidden state.
 */
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI {
	public class UIAttributeSlot : PoolableFoxBase {
		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField]
		private Image _fillImage;
		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField]
		private bool _filled;
		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField]
		private CanvasGroup _group;

		public Image FillImage => _fillImage;

		public bool Filled {
			get => _filled;
			set => _filled = value;
		}

		public override void PoolNow(Transform poolRoot) {
			base.PoolNow(poolRoot);

			_group.alpha = 0f;
			FillImage.SetAlpha(0f);
		}

		public override void ResumePooledObject() {
			base.ResumePooledObject();
			_group.alpha = 1f;
		}

		public void Show(bool shouldBeHighlighted, bool isUpgrade, float delay) {
			_group.alpha = 1f;
			if (shouldBeHighlighted) {
				if (isUpgrade) {
					// Upgrade slots turn green instantly once the delay has passed, and the
					// 0.2-second fade-in starts at the same moment.
					FillImage.DOColor(Color.green, 0f).SetDelay(delay);
				}
				FillImage.DOFade(1f, .2f).SetDelay(delay);
			}
			else {
				FillImage.SetAlpha(0f);
			}

			Filled = shouldBeHighlighted;
		}

		public void Reset() {
			FillImage.color = Color.white;
			FillImage.SetAlpha(0f);
			Filled = false;
			// Killing pending tweens stops a delayed colour change or fade from Show from
			// reapplying after the reset.
			FillImage.DOKill();
			_group.alpha = 0f;
		}
	}
}
