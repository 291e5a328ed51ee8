using System;
using DG.Tweening;
using UnityEngine;

namespace Fox.UI
{
    /// <summary>
    /// Base of screens and popups: Show fades the panel in and then calls Shown; Hide raises
    /// Hiding, fades it out and then calls Hidden, which deactivates it.
    /// </summary>
    public abstract class UIBase : FoxBase
    {
        protected const float TransitionDuration = 0.25f;

        private static ScreenManager _screenManager;
        private CanvasGroup _panelCanvas;
        private bool _isInitialized;

        /// <summary>
        /// Raised once when the panel starts hiding; the handlers are cleared then.
        /// </summary>
        public event Action Hiding;

        public static ScreenManager ScreenManager
        {
            get
            {
                if (_screenManager == null)
                {
                    _screenManager = FindObjectOfType<ScreenManager>();
                }
                return _screenManager;
            }
        }

        public CanvasGroup PanelCanvas
        {
            get
            {
                if (_panelCanvas == null)
                {
                    _panelCanvas = GetComponent<CanvasGroup>();
                    if (_panelCanvas == null)
                    {
                        _panelCanvas = gameObject.AddComponent<CanvasGroup>();
                    }
                }
                return _panelCanvas;
            }
        }

        public virtual void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            InitializeOnce();
            PanelCanvas.DOKill();
            gameObject.SetActive(true);
            PanelCanvas.interactable = true;
            PanelCanvas.blocksRaycasts = true;
            PanelCanvas.DOFade(1f, TransitionDuration).OnComplete(() => Shown(isBackNav));
        }

        public virtual void Shown(bool isBackNav = false)
        {
        }

        public virtual void Hide(bool wasBack)
        {
            var hiding = Hiding;
            Hiding = null;
            hiding?.Invoke();

            PanelCanvas.DOKill();
            PanelCanvas.interactable = false;
            PanelCanvas.blocksRaycasts = false;
            if (!gameObject.activeInHierarchy)
            {
                Hidden();
                return;
            }
            PanelCanvas.DOFade(0f, TransitionDuration).OnComplete(Hidden);
        }

        public virtual void Hidden()
        {
            gameObject.SetActive(false);
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Runs Initialize once, when the panel is first activated (or shown), so before its
        /// OnEnable and Show.
        /// </summary>
        private void InitializeOnce()
        {
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;
            Initialize();
        }

        private void Awake()
        {
            InitializeOnce();
        }
    }
}
