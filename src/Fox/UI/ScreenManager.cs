using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Fox.UI
{
    /// <summary>
    /// Shows one screen at a time (with a back history) and popups above it.
    /// Its screens and popups are every ScreenBase/PopupBase among its children, found and hidden at
    /// its Start; each is activated (and so initialized) before its Show. The start screen is added
    /// once IsReady.
    /// </summary>
    public class ScreenManager : FoxBase
    {
        [SerializeField] private Image _fadeImage;

        private readonly List<ScreenBase> _history = new List<ScreenBase>();
        private readonly List<PopupBase> _shownPopups = new List<PopupBase>();
        private List<UIBase> _panels;
        private ScreenBase _currentScreen;
        private ScreenBase _previousScreen;
        private Canvas _canvas;
        private CanvasGroup _canvasGroup;

        public virtual bool IsReady => true;

        public Canvas Canvas
        {
            get
            {
                if (_canvas == null)
                {
                    _canvas = GetComponent<Canvas>();
                    if (_canvas == null)
                    {
                        _canvas = gameObject.AddComponent<Canvas>();
                    }
                }
                return _canvas;
            }
        }

        public CanvasGroup CanvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                    if (_canvasGroup == null)
                    {
                        _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    }
                }
                return _canvasGroup;
            }
        }

        /// <summary>
        /// Whether the screens take more than one touch at a time.
        /// </summary>
        protected virtual bool EnableMultiTouch => false;

        private void Start()
        {
            FindPanels();
            StartCoroutine(AddStartScreenWhenReady());
        }

        private void Update()
        {
            if (!Input.GetKeyDown(KeyCode.Escape) || !CanvasGroup.interactable)
            {
                return;
            }
            // The back key presses the back button of the top popup.
            var popup = _shownPopups.LastOrDefault(p => p.gameObject.activeSelf && p.PanelCanvas.interactable);
            if (popup != null && popup.BackButton != null && popup.BackButton.gameObject.activeInHierarchy && popup.BackButton.interactable)
            {
                popup.BackButton.onClick.Invoke();
            }
        }

        /// <summary>
        /// Shows the first screen found; the game overrides it.
        /// </summary>
        protected virtual void AddStartScreen()
        {
            var screen = FindPanels().OfType<ScreenBase>().FirstOrDefault();
            if (screen != null)
            {
                Show(screen, null, false);
            }
        }

        public virtual TScreen ShowScreen<TScreen>(IPanelSubmitResult content = null) where TScreen : ScreenBase
        {
            var screen = GetPanel<TScreen>();
            Show(screen, content, false);
            return screen;
        }

        public virtual void HideScreen(ScreenBase screenToHide, bool wasBack = false)
        {
            if (screenToHide == _currentScreen)
            {
                _previousScreen = _currentScreen;
                _currentScreen = null;
            }
            screenToHide.Hide(wasBack);
        }

        public virtual TPopup ShowPopup<TPopup>() where TPopup : PopupBase
        {
            var popup = GetPanel<TPopup>();
            _shownPopups.Remove(popup);
            _shownPopups.Add(popup);
            popup.transform.SetAsLastSibling();
            popup.gameObject.SetActive(true);
            popup.Show(null, null, false);
            return popup;
        }

        /// <summary>
        /// Hides the current screen and shows again the one before it.
        /// </summary>
        public virtual void NavigateBack()
        {
            if (_history.Count == 0)
            {
                return;
            }
            var screen = _history[_history.Count - 1];
            _history.RemoveAt(_history.Count - 1);
            var current = _currentScreen;
            _previousScreen = current;
            _currentScreen = screen;
            if (current != null && current != screen && current.gameObject.activeSelf)
            {
                current.Hide(true);
            }
            screen.gameObject.SetActive(true);
            screen.Show(null, null, true);
        }

        public void ShowScreenAsync<TScreen>(float delay, Action<TScreen> onShown) where TScreen : ScreenBase
        {
            Delay(delay, () => onShown.SafeInvoke(ShowScreen<TScreen>()));
        }

        public bool IsShowingScreen<TScreen>() where TScreen : ScreenBase
        {
            return _currentScreen is TScreen;
        }

        /// <summary>
        /// Whether the screen shown before the current one was a TScreen.
        /// </summary>
        public bool WasShowingScreen<TScreen>() where TScreen : ScreenBase
        {
            return _previousScreen is TScreen;
        }

        public bool IsShowingAnyPopup()
        {
            return _shownPopups.Any(p => p.gameObject.activeSelf);
        }

        /// <summary>
        /// Fades the black cover in over duration, waits holdTime, then calls onBlack.
        /// </summary>
        public void FadeToBlack(float duration, float holdTime, Action onBlack)
        {
            _fadeImage.DOKill();
            _fadeImage.color = Color.black;
            _fadeImage.SetAlpha(0f);
            _fadeImage.gameObject.SetActive(true);
            _fadeImage.transform.SetAsLastSibling();
            _fadeImage.DOFade(1f, duration).OnComplete(() => Delay(holdTime, onBlack));
        }

        public void FadeFromBlack(float duration = 0.5f)
        {
            _fadeImage.DOKill();
            _fadeImage.DOFade(0f, duration).OnComplete(() => _fadeImage.gameObject.SetActive(false));
        }

        private void Show(ScreenBase screen, IPanelSubmitResult content, bool isBackNav)
        {
            var current = _currentScreen;
            if (current != null && current != screen)
            {
                // Going to a screen that is in the history cuts the history back to before it.
                var index = _history.IndexOf(screen);
                if (index >= 0)
                {
                    _history.RemoveRange(index, _history.Count - index);
                }
                else
                {
                    _history.Add(current);
                }
                if (current.gameObject.activeSelf)
                {
                    current.Hide(false);
                }
            }
            _previousScreen = current;
            _currentScreen = screen;
            screen.transform.SetAsLastSibling();
            screen.gameObject.SetActive(true);
            screen.Show(content, null, isBackNav);
        }

        /// <summary>
        /// Found once, at Start or at the first call that needs them, whichever comes first.
        /// </summary>
        private List<UIBase> FindPanels()
        {
            if (_panels == null)
            {
                _panels = GetComponentsInChildren<UIBase>(true).ToList();
                foreach (var panel in _panels)
                {
                    panel.gameObject.SetActive(false);
                }
            }
            return _panels;
        }

        private IEnumerator AddStartScreenWhenReady()
        {
            while (!IsReady)
            {
                yield return null;
            }
            AddStartScreen();
        }

        private T GetPanel<T>() where T : UIBase
        {
            var panel = FindPanels().OfType<T>().FirstOrDefault();
            if (panel == null)
            {
                throw new InvalidOperationException($"The screen manager has no {typeof(T).Name} among its children.");
            }
            return panel;
        }
    }
}
