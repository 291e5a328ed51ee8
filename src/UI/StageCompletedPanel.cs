/*
 * Runs the screen shown after a stage is completed. It shows the record floor and a heading that
 * names the finished stage, animates the expander button, menu button and coin tally into place,
 * and drives a LiftSelector that is built anew on each Show. The menu button and Escape open a
 * quit confirmation, the resume button goes to the HUD and continues to the next stage, and a
 * rating popup may appear two seconds after Show. The lift selector is paused while either popup
 * is up and resumed by that popup's callbacks. Hide keeps the removed lift so a later back
 * navigation can rebuild the selector with it.
 */
using DG.Tweening;
using Valdaro.Core;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Gameplay;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Fox;

namespace Valdaro.UI
{
    public class StageCompletedPanel : ScreenBaseOverride
    {
        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _stageCompletedHeadLabel = null;
        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _stageCompletedHeadBackLabel = null;
        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _floorInfoLabel = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _towerExpanderButton = null;
        [UsedImplicitly]
        [SerializeField]
        private RectTransform _expanderHolder = null;
        [UsedImplicitly]
        [SerializeField]
        private Image _towerExpanderArrowImage = null;
        [UsedImplicitly]
        [SerializeField]
        private Image _towerExpanderBackground = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _towerExpanderCloseButton = null;
        [UsedImplicitly]
        [SerializeField]
        private Slider _towerExpanderSlider = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _resumeGameButton = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _menuButton = null;
        [UsedImplicitly]
        [SerializeField]
        private CoinTally _coinTally = null;
        [UsedImplicitly]
        [SerializeField]
        private LiftSelectorConfiguration _selectorConfig = null;
        [UsedImplicitly]
        [SerializeField]
        private ParticleSystem _particles = null;

        ///////
        
        private IGameManager _gameManager;
        private ValdaroScreenManager _screenManager;
        private ISoundManager _soundManager;
        private IAppServices _appServices;

        private LiftSelector _liftSelector;
        private ILiftProfile _currentSelectedLift;

        /// <summary>
        /// Scale curve for the menu button's entrance: it overshoots to 1.222 at 0.183, dips to 0.8
        /// at 0.333, then settles through smaller swings to 1.0 at the end.
        /// </summary>
        private readonly AnimationCurve _menuButtonCurve = new AnimationCurve(
            new Keyframe(0, 0, 0.0f, 0.0f),
            new Keyframe(0.183f, 1.222f, 0, 0),
            new Keyframe(0.333f, 0.8f, 0, 0),
            new Keyframe(0.517f, 1.034f, 0, 0),
            new Keyframe(0.65f, 0.979f, 0, 0),
            new Keyframe(0.8f, 1.01f, 0, 0),
            new Keyframe(1.0f, 1.0f, 0.0f, 0.0f));

        private bool _towerIsShowing;
        /// <summary>
        /// Popup opened by TryShowRateUsPopup; Show clears it, and Hide and Hidden close it if it
        /// is still set.
        /// </summary>
        private GenericPopup _currentPopup;
        
        [UsedImplicitly]
        private void Start()
        {
            // Initializes the store service when this panel starts.
            this.GetStoreService().Initialize();
        }

        public void Init(StageOutroCompletedData data)
        {
            // A zero duration makes the rotation reset take effect at once.
            _towerExpanderArrowImage.transform.DORotate(new Vector3(0, 0, 0), 0);
        }

        protected override void Initialize()
        {
            _gameManager = this.GetGameManager();
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();
            _appServices = this.GetAppServices();

            // The quit popup pauses the lift selector and both of its callbacks resume it; the
            // second callback also quits the game and navigates to SelectionPanel.
            _menuButton.SafeAddListenerWithBackTap(() =>
            {
                _liftSelector.Pause();

                GenericPopup popup = _screenManager.ShowPopup<GenericPopup>();

                popup.Init(ScriptLocalization.Popups.QuitGameHead, ScriptLocalization.Popups.QuitGameUnsavedText,
                    ScriptLocalization.Popups.QuitGameCancelButton, ScriptLocalization.Popups.QuitGameOKButton, () =>
                    {
                        _liftSelector.Resume();
                    }, () =>
                    {
                        _soundManager.PlayClip("PauseQuit");
                        
                        _gameManager.QuitCurrentGame();
                        NavigateTo<SelectionPanel>(null);
                        _liftSelector.Resume();
                    });
            });

            _resumeGameButton.SafeAddListenerWithTap(() =>
            {
                // Navigates to the HUD before asking the game manager to resume into the next
                // stage.
                NavigateTo<HUDPanel>();
                _gameManager.ResumeToNextStage();
            });
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            Mask.localScale = Vector3.zero;
            
            base.Show(previousPanelResult, theme, isBackNav);

            _currentPopup = null;
            // On back navigation the selector is rebuilt with the lift saved in Hide; otherwise it
            // starts with none.
            _liftSelector = new LiftSelector(_selectorConfig, isBackNav ? _currentSelectedLift : null);
            _floorInfoLabel.text = _gameManager.RecordFloor.ToString();

            // The stage name is looked up with the key 'Stages/' plus the previous stage's Id and
            // inserted into the localized heading format, and both labels get the same text.
            string headText = string.Format(ScriptLocalization.StageCompletedPanel.StageCompleted,
                LocalizationManager.GetTranslation("Stages/" + _gameManager.Session.PreviousStage.Stage.Id));
            _stageCompletedHeadLabel.text = headText;
            _stageCompletedHeadBackLabel.text = headText;

            _stageCompletedHeadLabel.GetComponent<UnityEngine.Animation>().Play();
            _stageCompletedHeadBackLabel.GetComponent<UnityEngine.Animation>().Play();
            
            // Particles play only on a forward arrival, not when navigating back.
            if (!isBackNav)
            {
                _particles.Play();
            }
            
            _soundManager.PlayClip("StageCompletedHeadingAppear");
            
            var buttonTransform = _towerExpanderButton.GetComponent<RectTransform>();
            var cg = _coinTally.GetComponent<CanvasGroup>();
            
            // Sets the start state for the intro: the expander button sits at y = -400 at the
            // holder's x, the coin tally is transparent and the menu button has zero scale. The
            // button then slides to y = 0 over 0.75 with OutCubic, and only when that finishes
            // does the menu button scale up along _menuButtonCurve while the tally fades in.
            buttonTransform.anchoredPosition = new Vector2(_expanderHolder.anchoredPosition.x, -400);
            cg.alpha = 0;

            _menuButton.transform.localScale = Vector3.zero;
            
            buttonTransform.DOAnchorPosY(0, 0.75f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                 _menuButton.transform.DOScale(1, 1).SetEase(_menuButtonCurve);
                cg.DOFade(1, 0.75f);
            });

            Delay(2f, TryShowRateUsPopup);
        }

        private void TryShowRateUsPopup()
        {
            // Skipped when the app services don't allow asking for a rating or when a loading
            // panel is showing.
            if (!_appServices.CanAskForRating || _screenManager.IsShowingLoadingPanel)
            {
                return;
            }
            
            _liftSelector.Pause();
            
            GenericPopup popup = _screenManager.ShowPopup<GenericPopup>();
            _currentPopup = popup;

            popup.Init(ScriptLocalization.Popups.RatePopupHead, ScriptLocalization.Popups.RatePopupText,
                ScriptLocalization.Popups.RatePopupOKButton, ScriptLocalization.Popups.RatePopupCancelButton, () =>
                {
                    // The first callback opens the rating dialog through Delay(0.5f) and resumes
                    // the selector at once; the second callback resumes the selector and records
                    // the dismissal.
                    Delay(0.5f, () =>
                    {
                        _appServices.ShowRateDialog();
                    });
                    _liftSelector.Resume();
                },
                () =>
                {
                    _liftSelector.Resume();
                    _appServices.RatingDismissed();
                });
        }

        public override void Shown(bool isBackNav = false)
        {
            base.Shown(isBackNav);

            // The same 0.65f value is given to the lifts' setup and to the clip.
            _liftSelector.InitLifts(0.65f, true);
            _soundManager.PlayClip("StageCompletedLiftsAppear", 0.65f);
        }

        public override void Hide(bool wasBack)
        {
            base.Hide(wasBack);

            // Stops the coroutines this behaviour started before the lift is removed.
            StopAllCoroutines();

            // RemoveLift's result is kept for the next Show that has isBackNav set.
            _currentSelectedLift = _liftSelector.RemoveLift();

            if (_currentPopup != null)
            {
                _currentPopup.Hide(false);
            }
        }

        void ShowTowerExpander()
        {
            _towerIsShowing = true;
            _towerExpanderArrowImage.transform.DORotate(new Vector3(0, 0, -180), 0.5f);
            _liftSelector.RemoveLift();
            _liftSelector.HideSelectorUI();
            _screenManager.CanvasGroup.interactable = false;
            _towerExpanderBackground.DOFade(1, 0.5f);
            _towerExpanderBackground.raycastTarget = true;
        }

        void HideTowerExpander()
        {
            _towerIsShowing = false;
            _towerExpanderArrowImage.transform.DORotate(new Vector3(0, 0, 0), 0.5f);

            _liftSelector.InitLifts(0.35f, true);
            _soundManager.PlayClip("StageCompletedLiftsAppear", 0.35f);
            
            _towerExpanderBackground.DOFade(0, 0.5f);
            _towerExpanderBackground.raycastTarget = false;
            _screenManager.CanvasGroup.interactable = false;

            _expanderHolder.DOAnchorPosY(-400, 0.5f).SetEase(Ease.InQuad);
        }

        public override void Hidden()
        {
            base.Hidden();
            _towerIsShowing = false;

            if (_currentPopup != null)
            {
                _currentPopup.Hide(false);
            }
        }

        [UsedImplicitly]
        private void Update()
        {
            // Escape acts as the menu button, firing its onClick event, only while the screen
            // manager's canvas group is interactable and no popup is showing.
            if (Input.GetKeyDown(KeyCode.Escape) && _screenManager.CanvasGroup.interactable == true && !_screenManager.IsShowingAnyPopup())
            {
                _menuButton.onClick.Invoke();
            }
        }
    }
}
