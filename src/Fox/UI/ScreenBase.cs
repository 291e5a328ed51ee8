using DG.Tweening;
using Fox.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Fox.UI
{
    /// <summary>
    /// A full screen shown by the ScreenManager; its cancel button navigates back.
    /// </summary>
    public abstract class ScreenBase : UIBase
    {
        [SerializeField] private Button _cancelButton;
        [SerializeField] private RectTransform _mask;
        [SerializeField] private RectTransform _safeAreaParent;

        /// <summary>
        /// Scaled up to 1 whenever the screen shows.
        /// </summary>
        public RectTransform Mask => _mask;

        public RectTransform SafeAreaParent => _safeAreaParent;

        /// <summary>
        /// How far the safe area sits below the top of the screen (as a negative y offset).
        /// </summary>
        public float SafeAreaTopOffset => _safeAreaParent != null ? _safeAreaParent.anchoredPosition.y : 0f;

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            if (_cancelButton != null)
            {
                _cancelButton.SafeAddListener(CancelButtonClicked);
            }
            if (_mask != null)
            {
                _mask.DOKill();
                _mask.DOScale(1f, TransitionDuration);
            }
            base.Show(previousPanelResult, theme, isBackNav);
        }

        public TScreen NavigateTo<TScreen>(IPanelSubmitResult result = null) where TScreen : ScreenBase
        {
            return ScreenManager.ShowScreen<TScreen>(result);
        }

        public TPopup ShowPopup<TPopup>() where TPopup : PopupBase
        {
            return ScreenManager.ShowPopup<TPopup>();
        }

        protected virtual void CancelButtonClicked()
        {
            ScreenManager.NavigateBack();
        }
    }
}
