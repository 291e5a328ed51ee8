/*
 * Runs the in-game heads-up display for a lift stage by turning game-manager and tutorial-manager
 * events, subscribed in Initialize, into UI animation. Each objective follows one loop:
 * ObjectiveLoaded opens an objective window, HideDisplayAsync closes it after a tap or five
 * seconds and resumes play, SessionUpdate drives the countdown timer, and ObjectiveCompleted or
 * StageCompleted slides the top bar away and clears it. Lives and passenger counts live as spawned
 * UILife and UIPassenger children under the top-bar parents, and the pickup, death and revive
 * handlers edit them in place. Nearly all timing comes from DOTween tweens, Delay callbacks and
 * coroutines, so the relative delays fix the order things appear in. Shared flags such as
 * _userSkippingObjective and _currentFlasherMode carry state between these handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.User;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Quaternion = UnityEngine.Quaternion;
using Random = UnityEngine.Random;

namespace Valdaro.UI
{
    public class HUDPanel : ScreenBaseOverride
    {
        /// <summary>
        /// Kinds of warning the screen border can show. LastLife, OutOfTime and Mix pulse in an
        /// endless loop. The two Persistent modes fade in once to half alpha and stay. FlashBorder
        /// compares the requested mode with _currentFlasherMode, so a mode that is already running
        /// is not restarted.
        /// </summary>
        private enum FlasherMode
        {
            None,
            LastLife,
            OutOfTime,
            Mix,
            LastLifePersistent,
            OutOfTimePersistent
        }

        [UsedImplicitly][SerializeField] private bool _useLeftHanded;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _feedbackLabel;
        /// <summary>
        /// The top bar with timer, lives and passengers. It sits at SafeAreaTopOffset between
        /// objectives, drops to y -280 when HideDisplayAsync starts play, and goes back up before
        /// ClearTopBar empties it.
        /// </summary>
        [UsedImplicitly][SerializeField, Header("Top Bar")] private RectTransform _toplistRectTransform;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _timeSecLabel;
        /// <summary>
        /// Parent of the UIPassenger widgets built by PopulateTopBar; PassengersSaved counts them
        /// down and collapses them.
        /// </summary>
        [UsedImplicitly][SerializeField] private Transform _topBarPassengerParent;
        [UsedImplicitly][SerializeField] private GameObject _passengerPrefab;
        [UsedImplicitly][SerializeField] private GameObject _coinTally;
        /// <summary>
        /// Parent of the UILife hearts. Consumed hearts are moved to the front of the child list,
        /// so the last child is always a filled heart while any remain; the last-life pulse targets
        /// that child.
        /// </summary>
        [UsedImplicitly][SerializeField] private Transform _topBarLivesParent;
        [UsedImplicitly][SerializeField] private GameObject _livesPrefab;
        [UsedImplicitly][SerializeField] private GameObject _lifeAndPassengerPanel;
        [UsedImplicitly][SerializeField, Header("Steering and Pause")] private Button _pauseButton;
        [UsedImplicitly][SerializeField] private RectTransform _steeringButtonsRect;
        [UsedImplicitly][SerializeField] private EventTrigger _upButton;
        [UsedImplicitly][SerializeField] private EventTrigger _downButton;
        [UsedImplicitly][SerializeField] private Image _upButtonImage;
        [UsedImplicitly][SerializeField] private Image _downButtonImage;
        [UsedImplicitly][SerializeField] private Sprite _upButtonOn;
        [UsedImplicitly][SerializeField] private Sprite _upButtonOff;
        [UsedImplicitly][SerializeField] private Sprite _downButtonOn;
        [UsedImplicitly][SerializeField] private Sprite _downButtonOff;

        /// <summary>
        /// Objective window widgets. PopulateAndAnimateObjectiveWindow fills these per objective,
        /// and ResetObjectiveWindow or ResetObjectiveWindowOnSkip empties them again.
        /// </summary>
        [UsedImplicitly][SerializeField, Header("Objective Window")] private GameObject _objectiveWindowPassengerPrefab;
        [UsedImplicitly][SerializeField] private Transform _objectiveWindowPassengerParent;
        [UsedImplicitly][SerializeField] private GameObject _objectiveWindowLifePrefab;
        [UsedImplicitly][SerializeField] private Transform _objectiveWindowLifeParent;
        [UsedImplicitly][SerializeField] private GameObject _objectiveWindowTimeOnlyGO;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _objectiveWindowTimeOnlyTimeLabel;
        [UsedImplicitly][SerializeField] private GameObject _objectiveWindowTimeAndLifeGO;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _objectiveWindowTimeAndLifeTimeLabel;
        [UsedImplicitly][SerializeField] private CanvasGroup _objectiveWindowCanvasGroup;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _objectiveWindowStageNameLabel;
        [UsedImplicitly][SerializeField] private RectTransform _objectiveWindowRectTransform;
        [UsedImplicitly][SerializeField] private Image _objectiveWindowBackgroundFade;
        [UsedImplicitly][SerializeField] private Slider _objectiveWindowProgressSlider;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _objectiveWindowProgressLabel;
        [UsedImplicitly][SerializeField] private Button _skipObjectiveButton;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _skipObjectiveButtonLabel;
        [UsedImplicitly][SerializeField] private RewindController _rewindController;
        [UsedImplicitly][SerializeField] private CanvasGroup _rewindCanvas;
        [UsedImplicitly][SerializeField] private CanvasGroup _objectiveWindowPassengersCanvas;
        [UsedImplicitly][SerializeField] private CanvasGroup _objectiveWindowsLifeAndTimeCanvas;
        [UsedImplicitly][SerializeField] private CanvasGroup _skipObjectiveCanvasGroup;
        [UsedImplicitly][SerializeField] private Button _hideObjectiveWindowButton;
        [UsedImplicitly][SerializeField] private ParticleSystem _skipProgressBarParticles;
        [UsedImplicitly][SerializeField] private LayoutElement _adAndObjectiveLayoutElement;
        [UsedImplicitly][SerializeField] private Image _slappyAdsHeroImage;
        [UsedImplicitly][SerializeField] private List<Sprite> _slappyAdsImages;
        [UsedImplicitly][SerializeField] private RectTransform _animatedAdRect;
        [UsedImplicitly][SerializeField] private Button _chickenPoxAdButton;
        [UsedImplicitly][SerializeField] private CanvasGroup _objectiveCompletedCanvasGroup;
        [UsedImplicitly][SerializeField] private ParticleSystem _objectiveCompletedSparklesEffect;

        [UsedImplicitly][SerializeField, Header("Pause")] private TextMeshProUGUI _counterLabel;
        [UsedImplicitly][SerializeField] private Image _counterBackground;

        [UsedImplicitly][SerializeField, Header("Stage Completed and Gift")] private Image _nextStageArrowImage;
        [UsedImplicitly][SerializeField] private Button _claimGiftButton;
        [UsedImplicitly][SerializeField] private CanvasGroup _claimGiftCanvasGroup;
        [UsedImplicitly][SerializeField] private Image _giftBackground;
        [UsedImplicitly][SerializeField] private CanvasGroup _newGiftCanvasGroup;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _newGiftLabel;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _newGiftSubLabel;
        [UsedImplicitly][SerializeField] private Button _doubleCoinsButton;

        [UsedImplicitly][SerializeField, Header("Stage Completed")] private RectTransform _stageCompletedFeedback;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _stageCompletedFeedbackHeadLabel;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _statsFloorReachedLabel;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _statsReachedValueLabel;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _statsDeliveryLabel;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _statsDeliveredValueLabel;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _statsSurvivedLabel;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _statsSurvivedValueLabel;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _stageCompletedFeedbackTotalScoreLabel;
        /// <summary>
        /// Colours for the survived-value row of the stage-completed stats: positive when nobody
        /// died, negative otherwise.
        /// </summary>
        [UsedImplicitly][SerializeField] private Color _positiveLabelColor;
        [UsedImplicitly][SerializeField] private Color _negativeLabelColor;

        [UsedImplicitly][SerializeField, Header("Intro Sequence")] private Image _showhrustUpBackground;
        [UsedImplicitly][SerializeField] private TextMeshProUGUI _holdLabel;
        [UsedImplicitly][SerializeField] private GameObject _thrustUpParticleSystem;

        [UsedImplicitly][SerializeField, Header("Game Over")] private Transform _gameOverTransform;
        [UsedImplicitly][SerializeField] private Image _gameOverImage;
        [UsedImplicitly][SerializeField] private Sprite _outOfLivesSprite;
        [UsedImplicitly][SerializeField] private Sprite _outOfTimeSprite;
        [UsedImplicitly][SerializeField] private GameObject _gameOverClockLabel;

        /// <summary>
        /// Full-screen warning border tinted with one of the two colours below, driven by
        /// FlashBorder and hidden by ResetFlashingBorder.
        /// </summary>
        [UsedImplicitly][SerializeField, Header("Flashing Border")] private Image _flashingBorder;
        [UsedImplicitly][SerializeField] private Color _outOfTimeColor;
        [UsedImplicitly][SerializeField] private Color _outOfLivesColor;

        [UsedImplicitly][SerializeField, Header("Masking")] private Image _blacker;
        /// <summary>
        /// Mask that starts at scale 6 in Show and shrinks to 0.03 in StageOutroCompleted, after
        /// which _blacker turns opaque.
        /// </summary>
        [UsedImplicitly][SerializeField] private GameObject _invertedMaskGO;
        [UsedImplicitly][SerializeField] private CanvasGroup _invertedMaskCanvas;

        private IGameManager _gameManager;
        private ITutorialManager _tutorialManager;
        private ValdaroScreenManager _screenManager;
        private RectTransform _pauseButtonRect;
        private RectTransform _claimGiftButtonRect;
        private LayoutGroup _steeringLayoutGroup;
        private bool _thrustSliderAnimating;

        private CanvasGroup _pauseCanvasGroup;
        private CanvasGroup _downButtonCanvasGroup;
        private CanvasGroup _upButtonCanvasGroup;
        private Button _thrustUpButton;
        private Button _thrustDownButton;

        /// <summary>
        /// Rich-text material tag put before the timer digits. It is set to a red material once ten
        /// or fewer seconds remain and is empty otherwise.
        /// </summary>
        private string _timePrefix;
        private bool _timerColorChanged;
        /// <summary>
        /// Whole second seen on the previous SessionUpdate tick, so the punch, tick sound and
        /// border fire once per second change instead of every frame.
        /// </summary>
        private int _lastSecond;
        /// <summary>
        /// Toggled on each loop of the Mix border so its colour alternates between the time and
        /// life colours.
        /// </summary>
        private bool _colOn;
        /// <summary>
        /// Border mode last started. It starts at None. ResetFlashingBorder only deactivates the
        /// border and leaves this value unchanged, so a later FlashBorder call with the same mode
        /// just reactivates the existing object.
        /// </summary>
        private FlasherMode _currentFlasherMode;

        /// <summary>
        /// Top-bar passenger widgets in creation order; PassengersSaved looks them up by profile
        /// and type. ClearTopBar empties the list together with the spawned children.
        /// </summary>
        private List<UIPassenger> _uiPassengers = new List<UIPassenger>();

        /// <summary>
        /// Raised whenever the up button is pressed, or entered while input is held. Subscribers
        /// can use it to react to the first thrust.
        /// </summary>
        public event Action ThrustUpButtonPressed;
        public Func<bool> SkipCallback { get; set; }
        private ISoundManager _soundManager;
        private AudioSource _giftSpinAudioSource;
        private AudioSource _tutorialArrowAudioSource;
        /// <summary>
        /// Whole second last written to the timer label, so the text is only rebuilt when the
        /// displayed value changes.
        /// </summary>
        private int _lastSeconds;
        private IAdsManager _adsManager;
        private AnalyticsManager _analyticsManager;
        /// <summary>
        /// True once a rewarded ad has doubled the gift coins. It is passed to gift.Claim and reset
        /// in Show and StageOutroCompleted.
        /// </summary>
        private bool _isDoubled;
        private AudioSource _stageCompletedStinger;
        /// <summary>
        /// Gates SessionUpdate for tutorial stages only. HideDisplayAsync sets it and
        /// ObjectiveCompleted clears it, so tutorial timers stay frozen while the objective window
        /// is up.
        /// </summary>
        private bool _timerUpdateEnabled;
        /// <summary>
        /// Why the last objective failed, recorded by GameOver. SessionRevived reads it to pick
        /// between a timer count-up and heart-refill animation.
        /// </summary>
        private FailReason _lastFailReason;
        /// <summary>
        /// Handles of delayed pickup animations. ObjectiveCompleted stops both so they cannot fire
        /// into the next objective's rebuilt top bar; PassengerDied also checks the life handle.
        /// </summary>
        private Coroutine _timePickupCoroutine;
        private Coroutine _lifePickupCoroutine;
        /// <summary>
        /// Set when an objective ends by skipping. It shortens the next window's delay, animates
        /// the progress slider, withholds the skip button until HideDisplayAsync offers it again,
        /// and is cleared by ResetObjectiveWindow or SessionRestarted.
        /// </summary>
        private bool _userSkippingObjective;
        /// <summary>
        /// Set by the hide-window button and polled by HideDisplayAsync, which clears it once the
        /// window closes.
        /// </summary>
        private bool _hideObjectiveWindowUserInput;

        #region MonoBehaviour

        /// <summary>
        /// Wires all button listeners once. Initialize has already cached the services these
        /// lambdas use.
        /// </summary>
        [UsedImplicitly]
        private void Start()
        {
            if (_pauseButton != null)
            {
                _pauseButton.SafeAddListenerWithTap(() => { _gameManager.Pause(usePausePanel: true); });
            }

            _skipObjectiveButton.SafeAddListenerWithTap(() =>
            {
                // A successful skip ends the objective through the game manager and fades the skip
                // button out. When the skip cannot be afforded, the hide routine is stopped so the
                // objective window stays open while the coin store shows; Show restarts it on
                // return.
                if (_gameManager.TrySkipObjective(_gameManager.Session.CurrentStage.CurrentObjective.Objective))
                {
                    _gameManager.SkipObjective();
                    _skipObjectiveButton.interactable = false;
                    _skipObjectiveCanvasGroup.DOFade(0, 0.2f)
                        .OnComplete(() => _skipObjectiveCanvasGroup.gameObject.SetActive(false));
                }
                else
                {
                    StopCoroutine(HideDisplayAsync);
                    _screenManager.ShowScreen<CoinStorePanel>();
                }
            });

            // The store id passed to the ad button depends on whether the app runs on Android.
            var chickenPoxStoreId = Application.platform == RuntimePlatform.Android
                ? "com.example.chickenpox"
                : "000000000";

            _chickenPoxAdButton.SafeAddListenerWithTap(() => { NPBinding.Utility.OpenStoreLink(chickenPoxStoreId); });

            _hideObjectiveWindowButton.SafeAddListener(() => { _hideObjectiveWindowUserInput = true; });

            // PointerDown starts a move and PointerUp or PointerExit ends it. PointerEnter resumes
            // a move when a held pointer slides back onto a button, which lets the player drag
            // between up and down without lifting.
            _upButton.AddListener(EventTriggerType.PointerDown, UpButtonPressed);
            _downButton.AddListener(EventTriggerType.PointerDown, DownButtonPressed);
            _upButton.AddListener(EventTriggerType.PointerUp, ButtonReleased);
            _downButton.AddListener(EventTriggerType.PointerUp, ButtonReleased);
            _upButton.AddListener(EventTriggerType.PointerExit, ButtonReleased);
            _downButton.AddListener(EventTriggerType.PointerExit, ButtonReleased);
            _upButton.AddListener(EventTriggerType.PointerEnter, UpButtonEnter);
            _downButton.AddListener(EventTriggerType.PointerEnter, DownButtonEnter);
        }

        /// <summary>
        /// The object is deactivated before coroutines are stopped, so a pending hide routine or
        /// resume countdown cannot unpause the game after the HUD is gone.
        /// </summary>
        public override void Hide(bool wasBack)
        {
            transform.gameObject.SetActive(false);
            StopAllCoroutines();
            base.Hide(wasBack);
        }

        /// <summary>
        /// Picks one of three paths by the screen shown before. Returning from the coin store
        /// resumes the objective-window timer, returning from pause or a floor record runs the
        /// resume countdown, and any other entry resets the HUD for a fresh stage.
        /// </summary>
        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            if (ScreenManager.WasShowingScreen<CoinStorePanel>())
            {
                base.Show(previousPanelResult, theme, isBackNav);
                // The skip button's failure path stopped HideDisplayAsync before opening the
                // store, so it is started again here with the hide button re-enabled.
                StartCoroutine(HideDisplayAsync);
                _hideObjectiveWindowButton.interactable = true;
            }
            else if (ScreenManager.WasShowingScreen<PausePanel>() ||
                     ScreenManager.WasShowingScreen<NewFloorRecordPanel>())
            {
                base.Show(previousPanelResult, theme, isBackNav);

                // A session that ended while the pause or record panel was open hides the HUD
                // instead of counting down into a finished game.
                if (_gameManager.StageSession != null && _gameManager.StageSession.State == SessionState.GameOver)
                {
                    Hide(false);
                }
                else
                {
                    ResumeFromPauseCountdown();
                }
            }
            else
            {
                base.Show(previousPanelResult, theme, isBackNav);

                // Applies the stored handedness before anything shows; SettingsChanged does the
                // same when the setting changes later.
                FlipControls(_gameManager.IsLeftHanded);

                _objectiveCompletedCanvasGroup.gameObject.SetActive(false);

                _toplistRectTransform.anchoredPosition = new Vector2(0, SafeAreaTopOffset);
                _claimGiftCanvasGroup.alpha = 0;
                _claimGiftCanvasGroup.gameObject.SetActive(false);
                _claimGiftCanvasGroup.interactable = false;
                ResetFlashingBorder();
                _newGiftLabel.text = string.Empty;
                _newGiftSubLabel.text = string.Empty;
                _newGiftCanvasGroup.alpha = 0;
                // The gift label starts at half scale and the mask at scale 6, undoing what
                // ShowRewardLabelAnim and StageOutroCompleted left behind.
                _newGiftLabel.transform.localScale = new Vector3(0.5f, 0.5f, 1);
                _invertedMaskGO.transform.localScale = new Vector3(6, 6, 1);

                _counterBackground.SetAlpha(0);
                _counterBackground.transform.localScale = Vector3.one;

                // Kills any looping thrust-button pulse from a previous stage's outro before
                // resetting its scale.
                _thrustUpButton.transform.DOKill();
                _thrustUpButton.transform.localScale = Vector3.one;

                _stageCompletedFeedback.anchoredPosition = new Vector2(15, SafeAreaTopOffset);

                _holdLabel.SetAlpha(0);

                _isDoubled = false;
            }
        }

        [UsedImplicitly]
        private void OnApplicationFocus(bool hasFocus)
        {
            // Losing focus pauses with the pause panel, but only for a running, non-tutorial
            // session.
            if (!hasFocus && _gameManager.StageSession != null && _gameManager.StageSession.IsRunning &&
                !_gameManager.StageSession.Stage.IsTutorial)
            {
                _gameManager.Pause(usePausePanel: true);
            }
        }

        #endregion

        #region Setup

        /// <summary>
        /// Resolves services and subscribes every handler. It then caches components found on the
        /// buttons' parents and starts all controls hidden and non-blocking until an objective
        /// window closes.
        /// </summary>
        protected override void Initialize()
        {
            _gameManager = this.GetGameManager();
            _soundManager = this.GetSoundManager();
            _tutorialManager = this.GetTutorialManager();
            _gameManager.SettingsChanged += SettingsChanged;

            _screenManager = this.GetScreenManager();
            _adsManager = this.GetAdsManager();
            _analyticsManager = this.GetAnalyticsManager();
            _gameManager.ObjectiveLoaded += ObjectiveLoaded;
            _gameManager.ObjectiveCompleted += ObjectiveCompleted;
            _gameManager.GameOver += GameOver;
            _gameManager.StageCompleted += StageCompleted;
            _gameManager.StageOutroCompleted += StageOutroCompleted;
            _gameManager.PassengersSaved += PassengersSaved;
            _gameManager.PassengerDied += PassengerDied;
            _gameManager.Paused += ShowPauseScreen;
            _gameManager.SessionUpdate += SessionUpdate;
            _gameManager.PickupConfirmed += PickupConfirmed;
            _gameManager.NewPickupSpawned += NewPickupSpawned;
            _gameManager.SessionRevived += SessionRevived;
            _gameManager.SessionRestarted += SessionRestarted;

            _tutorialManager.TutorialStarted += HideThrustControls;
            _tutorialManager.ReadyForInput += ShowTutorialButtons;
            _tutorialManager.ShowButtonFx += ShowButtonFx;
            _tutorialManager.PassengerReadyForDropoff += KillThrustTween;

            // The pause button's parent carries the RectTransform that FlipControls moves and the
            // CanvasGroup that TogglePauseButton fades.
            _pauseButtonRect = _pauseButton.transform.parent.GetComponent<RectTransform>();
            _claimGiftButtonRect = _claimGiftCanvasGroup.GetComponent<RectTransform>();
            _steeringLayoutGroup = _steeringButtonsRect.GetComponent<LayoutGroup>();

            _pauseCanvasGroup = _pauseButton.transform.parent.GetComponent<CanvasGroup>();
            _upButtonCanvasGroup = _upButton.GetComponent<CanvasGroup>();
            _downButtonCanvasGroup = _downButton.GetComponent<CanvasGroup>();

            _thrustDownButton = _downButton.GetComponent<Button>();
            _thrustUpButton = _upButton.GetComponent<Button>();

            _toplistRectTransform.anchoredPosition = new Vector2(0, SafeAreaTopOffset);

            _downButtonCanvasGroup.alpha = 0;
            _downButtonCanvasGroup.blocksRaycasts = false;
            _upButtonCanvasGroup.alpha = 0;
            _upButtonCanvasGroup.blocksRaycasts = false;
            _pauseCanvasGroup.alpha = 0;
            _pauseCanvasGroup.blocksRaycasts = false;

            _thrustDownButton.interactable = false;
            _thrustUpButton.interactable = false;

            // The hidden flag passes false, so both thrust buttons fade to alpha 0 rather than the
            // dimmed 0.6.
            ToggleThrustDownButton(false, false);
            ToggleThrustUpButton(false, false);

            // Registers the timer's parent with TrailManager; OnDestroy deregisters the same
            // transform.
            TrailManager.RegisterTimeTransform(_timeSecLabel.transform.parent);
        }

        private void OnDestroy()
        {
            TrailManager.DeregisterTimeTransform(_timeSecLabel.transform.parent);
        }

        /// <summary>
        /// Called every session tick to update the countdown label, its colour and the border
        /// warning.
        /// </summary>
        private void SessionUpdate(IStageSession session, float deltaTime)
        {
            // Tutorial stages only update the timer when the objective has a time limit and the
            // objective window has closed.
            if (_gameManager.StageSession.Stage.IsTutorial)
            {
                if (!session.CurrentObjective.Objective.HasTimeLimit || !_timerUpdateEnabled)
                {
                    return;
                }
            }
            // The cast truncates, so 10.9 seconds shows as 10 and the red phase starts as soon as
            // the value drops below 11.
            var remainInt = (int) session.RemainingTimeInSeconds;

            if (remainInt < 11)
            {
                if (!_timerColorChanged)
                {
                    _timePrefix = "<material=\"digital-red\">";
                    _timerColorChanged = true;
                }

                // Fires once per whole-second change while in the red phase. The border shows
                // OutOfTime when more than one life remains or deaths are unlimited, and Mix
                // otherwise. For example, with 1 life left and a death limit of 3 it picks Mix.
                if (_lastSecond != remainInt)
                {
                    _timeSecLabel.transform.DOPunchScale(new Vector3(0.7f, 0.7f, 1), 0.7f, 2, 1);
                    _soundManager.PlayClip("TimerCountdown");
                    if (session.RemainingTimeInSeconds > 0)
                    {
                        if (session.CurrentObjective.RemainingLives > 1 ||
                            session.CurrentObjective.Objective.MaximumDeathCount == 0)
                        {
                            FlashBorder(FlasherMode.OutOfTime);
                        }
                        else
                        {
                            FlashBorder(FlasherMode.Mix);
                        }
                    }
                }
            }
            else if (_timerColorChanged)
            {
                _timePrefix = string.Empty;
                _timerColorChanged = false;
                ResetFlashingBorder();
            }

            _lastSecond = remainInt;

            if (remainInt == _lastSeconds) return;
            // The "00" format pads single digits, so 7 shows as "07".
            _timeSecLabel.text = _timePrefix + remainInt.ToString("00");
            _lastSeconds = remainInt;
        }

        private void SessionRestarted(IStageSession session)
        {
            _userSkippingObjective = false;
        }

        /// <summary>
        /// Rebuilds the lives row after a revive and then resumes play through the countdown.
        /// </summary>
        private void SessionRevived(IStageSession session)
        {
            _timePrefix = string.Empty;
            _timerColorChanged = false;
            _topBarLivesParent.DestroyAllChildren(true);

            // After a time-out the timer counts up from 00 and hearts fill at once. After a lives
            // failure the hearts refill one by one instead.
            var animateBecauseOfNoTime = _lastFailReason == FailReason.TimeDepleted;
            if (animateBecauseOfNoTime)
            {
                Delay(0, () => { _timeSecLabel.text = "00"; });
                _timeSecLabel.CountTimeLabelToValue(0, (int) session.RemainingTimeInSeconds, 0.75f, 1,
                    onUpdate: () => { _soundManager.PlayClip("TimerCountUp"); });
            }

            // Each heart is moved to the front after creation, which reverses creation order. With
            // a limit of 3 and 2 lives left, the children end as [consumed i=2, filled i=1, filled
            // i=0], keeping filled hearts at the end.
            for (var i = 0; i < session.CurrentObjective.Objective.MaximumDeathCount; i++)
            {
                var life = Instantiate(_livesPrefab);
                life.transform.SetParent(_topBarLivesParent, false);
                life.name = "life";
                var uiLife = life.GetComponent<UILife>();

                if (i <= session.CurrentObjective.RemainingLives - 1)
                {
                    uiLife.FillImage.SetAlpha(0);

                    if (!animateBecauseOfNoTime)
                    {
                        // Refilled hearts pop in sequence: i=0 at 1 s, i=1 at 1.333 s, i=2 at
                        // 1.666 s.
                        var delay = 1 + 0.333f * (i);
                        uiLife.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.3f, 1, 0).SetDelay(delay);
                        uiLife.FillImage.DOFade(1, 0.35f).SetDelay(delay);
                        _soundManager.PlayClip("PlayOnHeartFill", delay);
                    }
                    else
                    {
                        uiLife.FillImage.SetAlpha(1);
                    }
                }
                else
                {
                    uiLife.Consumed = true;
                    uiLife.FillImage.DOFade(0, 0.2f);
                }

                life.transform.SetAsFirstSibling();
            }

            // The 3-step countdown starts 1.75 s after the revive, after the heart or timer
            // animation.
            Delay(1.75f, () => { StartCoroutine(ResumeFromPauseCountdownAsync(3, 0.65f)); });

            // With one life left the last child, a filled heart, pulses. OnComplete restarts the
            // tween, so it beats until killed.
            if (session.CurrentObjective.RemainingLives == 1)
            {
                _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform
                    .DOPunchScale(new Vector3(0.1f, 0.1f, 1), 0.6f, 7, 1)
                    .SetDelay(0.65f).OnComplete(() =>
                        _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DORestart());

                FlashBorder(FlasherMode.LastLife);
            }

            if (session.CurrentObjective.Objective.PlayerCanFail)
            {
                // The top bar is only brought down for objectives where the player can fail.
                _toplistRectTransform.DOAnchorPosY(-280, 0);
            }
        }

        /// <summary>
        /// Empties one heart on a death and updates the last-life pulse. It only acts for
        /// objectives that use patience and show the pause button.
        /// </summary>
        private void PassengerDied()
        {
            if (!_gameManager.Session.CurrentStage.CurrentObjective.Objective.UsePatience ||
                !_gameManager.Session.CurrentStage.CurrentObjective.Objective.ShowPauseButton)
            {
                return;
            }

            // While a delayed life-pickup animation is pending, it is cancelled and this death
            // consumes no heart in the UI.
            if (_lifePickupCoroutine != null)
            {
                Debug.LogError("Pickup coroutine not null");
                StopCoroutine(_lifePickupCoroutine);
                _lifePickupCoroutine = null;
                return;
            }

            // Consumes the first filled heart in child order. Since consumed hearts sit at the
            // front, this is the leftmost filled one, and the last child stays filled until the
            // final life.
            foreach (Transform t in _topBarLivesParent)
            {
                var livesAndHeart = t.GetComponent<UILife>();
                if (livesAndHeart.Consumed)
                {
                    continue;
                }

                livesAndHeart.Consumed = true;
                t.localScale = Vector3.one;
                t.DOKill();
                t.DOPunchScale(new Vector3(-0.5f, -0.5f, 1), 0.3f, 1, 0);
                livesAndHeart.FillImage.DOFade(0, 0.2f);
                break;
            }

            // Reads the remaining lives after the death. At one, the last heart beats with a sound
            // that is muted while paused or hidden, and it loops only while lives stay at one. At
            // zero, the beat is stopped and the scale is reset.
            switch (_gameManager.Session.CurrentStage.CurrentObjective.RemainingLives)
            {
                case 1:
                    _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform
                        .DOPunchScale(new Vector3(0.1f, 0.1f, 1), 0.6f, 7, 1)
                        .SetDelay(0.65f).OnPlay(() =>
                        {
                            if (!_gameManager.StageSession.IsPaused && isActiveAndEnabled)
                            {
                                _soundManager.PlayClip("LifeHeartBeat");
                            }
                        })
                        .OnComplete(() =>
                        {
                            if (isActiveAndEnabled &&
                                _gameManager.Session.CurrentStage.CurrentObjective.RemainingLives == 1)
                            {
                                _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform
                                    .DORestart();
                            }
                        });

                    FlashBorder(FlasherMode.LastLife);
                    break;
                case 0:
                    _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DOKill();
                    _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.localScale =
                        Vector3.one;
                    break;
            }
        }

        /// <summary>
        /// Counts down top-bar passenger widgets for each correctly delivered passenger, matched by
        /// profile equality and type.
        /// </summary>
        private void PassengersSaved(PassengerSavedData data)
        {
            foreach (var passenger in data.CorrectArrivers)
            {
                var uiPassenger = _uiPassengers.FirstOrDefault(c => Equals(c.Profile, passenger.Profile) &&
                                                                    c.Type == passenger.Type);


                // Unmatched passengers and widgets already at zero are skipped, so extra arrivals
                // of a completed type change nothing.
                if (uiPassenger == null || uiPassenger.Count <= 0) continue;

                uiPassenger.transform.localScale = Vector3.one;
                uiPassenger.transform.DOKill();
                uiPassenger.transform.DOPunchScale(new Vector3(0.8f, 0.4f, 1), 0.45f, 1, 0);
                uiPassenger.Count--;

                // A requirement reaching zero shows its tick and hides the count. One second later
                // it slides up 360 units, then shrinks its layout width to zero over 0.5 s so
                // neighbours close the gap, and is finally deactivated.
                if (uiPassenger.Count <= 0)
                {
                    uiPassenger.ToggleImage.gameObject.SetActive(true);
                    uiPassenger.ToggleImage.transform.localScale = Vector3.one;
                    uiPassenger.ToggleImage.transform.DOKill();
                    uiPassenger.ToggleImage.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.3f, 1, 0).SetDelay(0.4f);
                    uiPassenger.CountLabel.gameObject.SetActive(false);

                    uiPassenger.Offset.DOAnchorPosY(360, 0.65f).SetDelay(1).SetEase(Ease.InOutQuad).OnComplete(
                        () =>
                        {
                            uiPassenger.Layout.DOMinSize(new Vector2(0, uiPassenger.Layout.minHeight), 0.5f)
                                .SetEase(Ease.InOutSine);
                            uiPassenger.Layout
                                .DOPreferredSize(new Vector2(0, uiPassenger.Layout.minHeight), 0.5f)
                                .SetEase(Ease.InOutSine).OnComplete(
                                    () => { uiPassenger.transform.transform.gameObject.SetActive(false); });
                        });
                    continue;
                }

                uiPassenger.CountLabel.text = uiPassenger.Count.ToString();
                uiPassenger.CountLabel.transform.localScale = Vector3.one;
                uiPassenger.CountLabel.transform.DOKill();
                uiPassenger.CountLabel.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.3f, 1, 0).SetDelay(0.4f);
            }

            PlayDropOffSfx(data);
        }

        /// <summary>
        /// Chooses a drop-off sound from the summed weight of delivered passengers, with a
        /// "Complete" variant when the weight equals lift capacity. For example, weights 1+2 = 3
        /// play the 3Complete clip in a capacity-3 lift and the plain 3 clip in a capacity-4 lift.
        /// Weights above 3 use the 4 clips, and 0 plays nothing.
        /// </summary>
        private void PlayDropOffSfx(PassengerSavedData data)
        {
            var weight = data.CorrectArrivers.Select(p => p.Type.Weight).Sum();
            if (weight == _gameManager.CurrentLift.Capacity)
            {
                switch (weight)
                {
                    case 2:
                        _soundManager.PlayClip("PassengerDropOff_2Complete");
                        break;
                    case 3:
                        _soundManager.PlayClip("PassengerDropOff_3Complete");
                        break;
                    case 0:
                        break;
                    default:
                        _soundManager.PlayClip("PassengerDropOff_4Complete");
                        break;
                }
            }
            else
            {
                switch (weight)
                {
                    case 1:
                        _soundManager.PlayClip("PassengerDropOff_1");
                        break;
                    case 2:
                        _soundManager.PlayClip("PassengerDropOff_2");
                        break;
                    case 3:
                        _soundManager.PlayClip("PassengerDropOff_3");
                        break;
                    case 0:
                        break;
                    default:
                        _soundManager.PlayClip("PassengerDropOff_4");
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the game-over badge for the failure reason, then hides it again; the revive or
        /// retry flow runs elsewhere.
        /// </summary>
        private void GameOver(ObjectiveFailedData data)
        {
            _gameOverTransform.gameObject.SetActive(true);
            _gameOverClockLabel.SetActive(false);
            _timeSecLabel.transform.DOKill();
            _timeSecLabel.transform.localScale = Vector3.one;
            _timerColorChanged = false;
            ResetFlashingBorder();

            _timeSecLabel.transform.DOKill();
            _timeSecLabel.transform.localScale = Vector3.one;

            // Scales the badge animation. It is 1.75 for running out of lives and 1 for running
            // out of time.
            var factor = 1f;
            _gameOverImage.GetComponent<CanvasGroup>().alpha = 1;

            _lastFailReason = data.Reason;

            switch (data.Reason)
            {
                case FailReason.TooManyDead:
                    _gameOverImage.sprite = _outOfLivesSprite;
                    factor = 1.75f;
                    // Persistent modes fade the border in once and hold it at half alpha until the
                    // sequence below resets it.
                    FlashBorder(FlasherMode.LastLifePersistent);
                    break;
                case FailReason.TimeDepleted:
                    _gameOverClockLabel.SetActive(true);
                    _gameOverImage.sprite = _outOfTimeSprite;
                    FlashBorder(FlasherMode.OutOfTimePersistent);
                    break;
            }

            // Waits 0.75 s, snaps to 5×factor, then shrinks to 1.4×factor over 0.4 s while fading
            // in from 0. It holds 1.6 s and fades out over 0.5 s. For a lives failure that is
            // scale 8.75 down to 2.45, about 3.25 s in total.
            DOTween.Sequence().AppendInterval(0.75f).Append(_gameOverTransform.DOScale(5 * factor, 0f))
                .Append(_gameOverTransform.DOScale(1.4f * factor, 0.4f).SetEase(Ease.InQuart))
                .Join(_gameOverImage.GetComponent<CanvasGroup>().DOFade(0, 0.25f).From()).AppendInterval(1.6f)
                .Append(_gameOverImage.GetComponent<CanvasGroup>().DOFade(0, 0.5f))
                .OnComplete(() =>
                {
                    _gameOverTransform.gameObject.SetActive(false);
                    ResetFlashingBorder();
                });
        }

        /// <summary>
        /// Activates the border on every call, but only starts a new tween when the mode differs
        /// from the one running. This keeps the once-per-second calls from SessionUpdate from
        /// restarting the pulse.
        /// </summary>
        private void FlashBorder(FlasherMode mode)
        {
            _flashingBorder.gameObject.SetActive(true);

            if (_currentFlasherMode == mode)
            {
                return;
            }

            _flashingBorder.DOKill();
            _flashingBorder.SetAlpha(0.5f);
            switch (mode)
            {
                case FlasherMode.LastLife:
                    _flashingBorder.color = _outOfLivesColor;
                    _flashingBorder.SetAlpha(0.5f);
                    // SetLoops(-1) with the default restart type fades 0.5 to 0 and jumps back
                    // each cycle. The life pulse cycles every 1.25 s and the time pulse every 1.0
                    // s.
                    _flashingBorder.DOFade(0, 1.25f).SetEase(Ease.InOutSine).SetLoops(-1);
                    _currentFlasherMode = FlasherMode.LastLife;
                    break;
                case FlasherMode.OutOfTime:
                    _flashingBorder.color = _outOfTimeColor;
                    _flashingBorder.SetAlpha(0.5f);
                    _flashingBorder.DOFade(0, 1.0f).SetEase(Ease.InOutSine).SetLoops(-1);
                    _currentFlasherMode = FlasherMode.OutOfTime;
                    break;
                case FlasherMode.Mix:
                    _flashingBorder.SetAlpha(0.5f);
                    // Mix keeps one tween and swaps the border colour at the end of each
                    // one-second cycle, alternating time and life colours.
                    _flashingBorder.DOFade(0, 1.0f).SetEase(Ease.InOutSine).SetLoops(-1).OnStepComplete(
                        () =>
                        {
                            _flashingBorder.color = _colOn ? _outOfTimeColor : _outOfLivesColor;
                            _colOn = !_colOn;
                        });
                    _currentFlasherMode = FlasherMode.Mix;
                    break;
                case FlasherMode.LastLifePersistent:
                    _flashingBorder.color = _outOfLivesColor;
                    _flashingBorder.SetAlpha(0f);
                    _flashingBorder.DOFade(0.5f, 0.5f).SetEase(Ease.InOutSine);
                    _currentFlasherMode = FlasherMode.LastLifePersistent;
                    break;
                case FlasherMode.OutOfTimePersistent:
                    _flashingBorder.color = _outOfTimeColor;
                    _flashingBorder.SetAlpha(0f);
                    _flashingBorder.DOFade(0.5f, 0.5f).SetEase(Ease.InOutSine);
                    _currentFlasherMode = FlasherMode.OutOfTimePersistent;
                    break;
            }
        }

        private void ResetFlashingBorder()
        {
            _flashingBorder.gameObject.SetActive(false);
        }

        /// <summary>
        /// Stops pending pickup animations and reports progress. It then either runs the skip
        /// transition or the normal completion sequence that clears the top bar and starts the next
        /// objective.
        /// </summary>
        private void ObjectiveCompleted(ObjectiveCompletedData data)
        {
            if (_timePickupCoroutine != null)
            {
                StopCoroutine(_timePickupCoroutine);
                _timePickupCoroutine = null;
            }

            if (_lifePickupCoroutine != null)
            {
                StopCoroutine(_lifePickupCoroutine);
                _lifePickupCoroutine = null;
            }

            _analyticsManager.ReportProgress(data);

            // Skip path: the skip button fades, the window's sections are emptied while the window
            // stays up, and a rewind effect runs. The next objective starts at once. The top bar
            // is left as is because PopulateTopBar clears it before rebuilding.
            if (data.WasSkipped)
            {
                _userSkippingObjective = true;
                _skipObjectiveButton.interactable = false;
                _skipObjectiveCanvasGroup.DOFade(0, 0.2f)
                    .OnComplete(() => _skipObjectiveCanvasGroup.gameObject.SetActive(false));
                _skipProgressBarParticles.Play();
                ResetObjectiveWindowOnSkip();

                _rewindController.enabled = true;
                _soundManager.PlayClip("Rewind");
                _rewindCanvas.DOFade(1, 0.3f);
                _gameManager.StartNextObjective();
                return;
            }

            // The pause button is hidden, while the thrust buttons stay visible but dimmed to 0.6
            // and stop taking input.
            TogglePauseButton(false, false);
            ToggleThrustUpButton(false, true);
            ToggleThrustDownButton(false, true);
            _timerUpdateEnabled = false;

            ResetFlashingBorder();

            // Stops the last-life heartbeat before the row is destroyed.
            if (_topBarLivesParent.childCount > 0)
            {
                _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DOKill();
            }

            // The completion badge appears at 0.7 s and fades out from 1.6 s, while the top bar
            // rises from 0.5 s and is cleared when it arrives.
            _objectiveCompletedCanvasGroup.alpha = 1;
            Delay(0.7f, () =>
            {
                _objectiveCompletedCanvasGroup.gameObject.SetActive(true);
                _soundManager.PlayClip("ObjectiveCompleteBadgeAppear");
            });
            _objectiveCompletedCanvasGroup.DOFade(0, 0.2f).SetDelay(1.6f).OnComplete(() =>
                _objectiveCompletedCanvasGroup.gameObject.SetActive(false));
            _toplistRectTransform.DOAnchorPosY(SafeAreaTopOffset, 1f).SetEase(Ease.OutBounce).SetDelay(0.5f)
                .OnComplete(ClearTopBar);

            Delay(0.5f, () => { _gameManager.StartNextObjective(); });
            _soundManager.PlayClip("ClappingMultiple", 0f, 4f);
        }

        /// <summary>
        /// The pause button is always hidden. Tutorial pauses and pauses without a panel, such as
        /// the pickup popup's, stop here and leave the thrust buttons and the heart pulse
        /// untouched.
        /// </summary>
        private void ShowPauseScreen(PausedData data)
        {
            TogglePauseButton(false, false);

            if (_gameManager.StageSession.Stage.IsTutorial || !data.UsePausePanel)
            {
                return;
            }

            ToggleThrustUpButton(false, false);
            ToggleThrustDownButton(false, false);
            NavigateTo<PausePanel>();
            if (_topBarLivesParent.childCount > 0)
            {
                // Pauses the last heart's pulse by target so it can be resumed after the
                // countdown.
                DOTween.Pause(_topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform);
            }
        }

        private void ResumeFromPauseCountdown()
        {
            // Does nothing unless the HUD is the visible screen. The pickup popup also calls this
            // when it closes.
            if (!_screenManager.IsShowingScreen<HUDPanel>()) return;

            StartCoroutine(ResumeFromPauseCountdownAsync(3, .65f));
        }

        /// <summary>
        /// Shows a countdown, one step every timerUpdateRate seconds, then unpauses. With 3 steps
        /// at 0.65 s it shows 3, 2, 1 and unpauses after about 1.95 s. It then re-enables the
        /// controls and resumes the heart pulse.
        /// </summary>
        private IEnumerator ResumeFromPauseCountdownAsync(int steps, float timerUpdateRate)
        {
            var stepsLeft = steps;
            _counterBackground.DOFade(1, 0.25f);
            _counterLabel.DOFade(1, 0.25f);

            _soundManager.PlayClip("UnPauseCountdown");

            while (stepsLeft > 0)
            {
                // ShowFeedback starts each number's exit at 0.8 s, but the next step comes at 0.65
                // s and its DOKill cuts the previous exit short.
                ShowFeedback(stepsLeft.ToString("F0"), _counterLabel, 0, 0.35f, 0.8f, stepsLeft != 1);
                stepsLeft--;
                _counterBackground.transform.localScale = Vector3.one;

                _counterBackground.transform
                    .DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.1f, 10, 1);
                yield return new WaitForSeconds(timerUpdateRate);
            }

            _counterLabel.transform.localScale = Vector3.one;
            _counterLabel.DOFade(0, 0f);
            _gameManager.UnPause();
            _counterBackground.DOFade(0, 0.1f).OnComplete(() =>
            {
                _counterBackground.transform.localScale = Vector3.one;
            });

            ToggleThrustUpButton(true, true);
            ToggleThrustDownButton(true, true);
            TogglePauseButton(true, true);

            if (_topBarLivesParent.childCount > 0)
            {
                DOTween.Play(_topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform);
            }
        }

        private void NewPickupSpawned(IPickup pickup)
        {
            // Pauses without the pause panel, so ShowPauseScreen returns early; the popup resumes
            // play through the countdown.
            _gameManager.Pause(false);
            var popup = _screenManager.ShowPopup<PickupPopup>();
            popup.Init(pickup, ResumeFromPauseCountdown);
        }

        /// <summary>
        /// A pickup can grant lives and time together. Time is only added when the session has a
        /// time limit.
        /// </summary>
        private void PickupConfirmed(IPickup pickup, PickupEventData eventData)
        {
            if (pickup.Lives > 0)
            {
                HandleLivesPickup(pickup, eventData);
            }

            if (pickup.ExtraSeconds > 0 && _gameManager.StageSession.HasTimeLimit)
            {
                HandleTimePickup(pickup, eventData);
            }
        }

        /// <summary>
        /// When the pickup has a collect delay, the remaining time is read when the delay ends
        /// rather than now. The seconds that ticked during the delay are then part of the base the
        /// extra time is added to.
        /// </summary>
        private void HandleTimePickup(IPickup pickup, PickupEventData eventData)
        {
            if (eventData.CollectDelay > 0)
            {
                var seconds = pickup.ExtraSeconds;
                _timePickupCoroutine =
                    StartCoroutine(MiscExtensions.DelayInvoke(() =>
                    {
                        var previousTime = _gameManager.StageSession.RemainingTimeInSeconds;
                        TimeAdded(previousTime, seconds);
                    }, eventData.CollectDelay));
            }
            else
            {
                var previousTime = _gameManager.StageSession.RemainingTimeInSeconds;
                TimeAdded(previousTime, pickup.ExtraSeconds);
            }
        }

        /// <summary>
        /// The session's lives are raised at once, while only the heart animation waits for the
        /// collect delay. The stored handle lets PassengerDied and ObjectiveCompleted cancel it.
        /// </summary>
        private void HandleLivesPickup(IPickup pickup, PickupEventData eventData)
        {
            var oldLives = _gameManager.StageSession.CurrentObjective.RemainingLives;
            _gameManager.StageSession.SetRemainingLives(oldLives + pickup.Lives);

            if (eventData.CollectDelay > 0)
            {
                var lives = pickup.Lives;
                _lifePickupCoroutine =
                    StartCoroutine(MiscExtensions.DelayInvoke(() => { LivesChanged(oldLives, lives); },
                        eventData.CollectDelay));
            }
            else
            {
                LivesChanged(oldLives, pickup.Lives);
            }
        }

        /// <summary>
        /// Refills consumed hearts. The second argument is the number of lives gained, one heart
        /// per life, scanning hearts from the rightmost world x position. It stops early when no
        /// consumed heart is left. For example, gaining 2 with hearts [consumed, consumed, filled]
        /// refills both.
        /// </summary>
        private void LivesChanged(int oldLives, int newLives)
        {
            var lifeHearts = _topBarLivesParent.GetComponentsInChildren<UILife>()
                .OrderByDescending(t => t.transform.position.x).ToArray();

            var firstTimeCallingLastLife = false;
            if (newLives > 0)
            {
                ResetFlashingBorder();
            }

            for (var i = 0; i < newLives; i++)
            {
                var found = false;
                for (var index = 0; index < lifeHearts.Length; index++)
                {
                    var t = lifeHearts[index];
                    if (!t.Consumed)
                    {
                        continue;
                    }

                    // On the first refill after being down to one life, every heart's pulse is
                    // killed and its scale reset, ending the last-life heartbeat.
                    if (oldLives == 1 && !firstTimeCallingLastLife)
                    {
                        firstTimeCallingLastLife = true;
                        ResetFlashingBorder();

                        for (var j = 0; j < lifeHearts.Length; j++)
                        {
                            lifeHearts[j].transform.localScale = Vector3.one;
                            lifeHearts[j].transform.DOKill();
                        }
                    }

                    t.Consumed = false;
                    t.transform.localScale = Vector3.one;
                    t.transform.DOKill();
                    t.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.3f, 1, 0);
                    t.FillImage.DOFade(1, 0.35f);
                    found = true;
                    break;
                }

                if (!found)
                {
                    break;
                }
            }

            // Clearing the handle marks the delayed pickup as done, so a later PassengerDied
            // consumes hearts normally.
            _lifePickupCoroutine = null;
        }

        /// <summary>
        /// Writes the new remaining time to the session, counts the label up and bounces the timer.
        /// For example, 8.6 s plus 10 sets 18.6 s and counts the label from 8 to 18. The parent and
        /// label scale to 1.3 over 0.4 s and back.
        /// </summary>
        private void TimeAdded(float oldTime, float additionalTime)
        {
            var newTime = oldTime + additionalTime;
            _gameManager.StageSession.SetRemainingTime(newTime);
            _timeSecLabel.CountTimeLabelToValue((int) oldTime, (int) newTime, .75f, 0,
                onUpdate: () => { _soundManager.PlayClip("TimerCountUp"); });

            var t = _timeSecLabel.transform;
            var parent = t.parent;
            parent.localScale = Vector3.one;
            t.localScale = Vector3.one;
            var seq = DOTween.Sequence();
            seq.Append(parent.DOScale(Vector3.one * 1.3f, 0.4f).SetEase(Ease.OutSine));
            seq.Join((t.DOScale(Vector3.one * 1.3f, 0.4f).SetEase(Ease.OutSine)));
            seq.Append(parent.DOScale(Vector3.one, 0.4f).SetEase(Ease.InSine));
            seq.Join((t.DOScale(Vector3.one, 0.3f).SetEase(Ease.InSine)));
        }

        /// <summary>
        /// Hooks the gift's events, hides controls and the top bar, then fills and slides in the
        /// stage stats panel that leads into ShowStageOutro.
        /// </summary>
        private void StageCompleted(StageCompletedData data)
        {
            _analyticsManager.ReportProgress(data);
            if (data.HasGiftToClaim)
            {
                data.Gift.ReadyToClaim += ShowClaimButton;
                data.Gift.Collected += GiftHitByLift;
                data.Gift.GiftAreaReached += GiftAreaReached;
                // ReadyToClaim runs both ShowClaimButton and the game manager's gift collection.
                data.Gift.ReadyToClaim += obj => { _gameManager.CollectGift(); };
            }

            ResetFlashingBorder();
            HideThrustControls();
            TogglePauseButton(false, false);

            _toplistRectTransform.DOAnchorPosY(SafeAreaTopOffset, 1f).SetEase(Ease.OutBounce).SetDelay(1f)
                .OnComplete(ClearTopBar);

            _objectiveCompletedCanvasGroup.alpha = 1;
            Delay(0.7f, () =>
                {
                    _objectiveCompletedCanvasGroup.gameObject.SetActive(true);
                    _soundManager.PlayClip("ObjectiveCompleteLastBadgeAppear");
                    if (_objectiveCompletedSparklesEffect != null)
                    {
                        _objectiveCompletedSparklesEffect.Play();
                    }
                });

            // The final badge is visible from 0.7 s to 2.6 s, longer than the per-objective badge.
            _objectiveCompletedCanvasGroup.DOFade(0, 0.2f).SetDelay(2.6f).OnComplete(() =>
                _objectiveCompletedCanvasGroup.gameObject.SetActive(false));

            _statsSurvivedValueLabel.text = string.Empty;
            _statsDeliveredValueLabel.text = string.Empty;
            _statsReachedValueLabel.text = string.Empty;
            _stageCompletedFeedbackHeadLabel.text = string.Empty;
            _stageCompletedFeedbackTotalScoreLabel.alpha = 0;

            // With no deaths a fixed headline is used. Otherwise one entry is picked at random
            // from a comma-separated localized list.
            if (data.DeadPassengers == 0)
            {
                _stageCompletedFeedbackHeadLabel.text = ScriptLocalization.GamePanel.FeedbackHeadNoLifeLost;
                _statsSurvivedValueLabel.color = _positiveLabelColor;
            }
            else
            {
                _statsSurvivedValueLabel.color = _negativeLabelColor;
                var random = ScriptLocalization.GamePanel.RandomFeedback;
                random = random.Split(new[] {','}).GetRandomElement();
                _stageCompletedFeedbackHeadLabel.text = random;
            }

            // Elapsed time is split for the stats text. For example, 125 s gives 2 minutes and 5
            // seconds.
            var span = TimeSpan.FromSeconds(data.StageSession.ElapsedTime);
            _statsFloorReachedLabel.text = string.Format(ScriptLocalization.GamePanel.StatsFloorReached,
                data.StageSession.HighestFloorWithArrivers, span.Minutes, span.Seconds);
            _statsDeliveryLabel.text =
                string.Format(ScriptLocalization.GamePanel.StatsPassengerDelivered, data.PassengersDelivered);

            string survivalString;
            switch (data.DeadPassengers)
            {
                case 0:
                    survivalString = ScriptLocalization.GamePanel.StatsSurvivorsNoDead;
                    break;
                case 1:
                    survivalString = ScriptLocalization.GamePanel.StatsSurvivorsOneDead;
                    break;
                default:
                    survivalString =
                        string.Format(ScriptLocalization.GamePanel.StatsSurvivorsMultipleDeaths, data.DeadPassengers);
                    break;
            }

            _statsSurvivedLabel.text = survivalString;
            _stageCompletedFeedbackTotalScoreLabel.text =
                string.Format(ScriptLocalization.GamePanel.YourScore, $"{data.Score:n0}");
            // The n0 format can use a non-breaking space as group separator in some cultures.
            // Replacing it gives commas, so "12 345" becomes "12,345".
            _stageCompletedFeedbackTotalScoreLabel.text =
                _stageCompletedFeedbackTotalScoreLabel.text.Replace("\u00A0", ",");
            // The stats panel slides down after 2.4 s, and its arrival starts the score count-up.
            _stageCompletedFeedback.DOAnchorPosY(-850f, 0.6f).SetEase(Ease.InOutCubic).SetDelay(2.4f)
                .OnStart(() => { _soundManager.PlayClip("ScoreScoreIn"); })
                .OnComplete(() => { ShowStageOutro(data); });
        }

        private void ShowStageOutro(StageCompletedData data)
        {
            // Schedules one row's sounds. After the given delay a count-up clip plays and is
            // stopped after 0.75 s, but only for a non-zero value. An end clip follows at 0.75 s
            // either way.
            Action<float, float> createCountSequence = (delay, newValue) =>
            {
                Delay(delay, () =>
                {
                    if (!Mathf.Approximately(0f, newValue))
                    {
                        var countUp = _soundManager.PlayClip("StageCompleteScoreCountUp");
                        Delay(0.75f, () =>
                        {
                            if (countUp != null)
                            {
                                countUp.Stop();
                            }
                        });
                    }

                    Delay(0.75f, () => { _soundManager.PlayClip("StageCompleteScoreCountUpEnd"); });
                });
            };

            // Rows count in sequence, 0.75 s each: floor bonus at 0 s, deliveries at 0.75 s,
            // survivors at 1.5 s. Each ends with the final formatted text and a punch.
            createCountSequence(0, data.FloorBonus);
            _statsReachedValueLabel.CountLabelToValue(0, data.FloorBonus, 0.75f, 0, true);
            Delay(0.75f, () =>
            {
                _statsReachedValueLabel.text = "+ " + $"{data.FloorBonus:n0}".Replace("\u00A0", ",");
                _statsReachedValueLabel.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.7f, 2, 1f);
            });

            createCountSequence(0.75f, data.DeliveredPassengersBonus);
            _statsDeliveredValueLabel.CountLabelToValue(0, data.DeliveredPassengersBonus, 0.75f, 0.75f, true);
            Delay(1.5f, () =>
            {
                _statsDeliveredValueLabel.text = "+ " + $"{data.DeliveredPassengersBonus:n0}".Replace("\u00A0", ",");
                _statsDeliveredValueLabel.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.7f, 2, 1f);
            });

            // With deaths the row shows a minus sign and the absolute bonus. For example, -200
            // with two deaths reads "- 200".
            var deathPrefix = data.DeadPassengers > 0 ? "- " : "+ ";
            createCountSequence(1.5f, data.DeadPassengersBonus);
            _statsSurvivedValueLabel.CountLabelToValue(0, data.DeadPassengersBonus, 0.75f, 1.5f, true);
            Delay(2.25f, () =>
            {
                _statsSurvivedValueLabel.text =
                    deathPrefix + $"{Mathf.Abs(data.DeadPassengersBonus):n0}".Replace("\u00A0", ",");
                _statsSurvivedValueLabel.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.7f, 2, 1f);
            });

            // At 3 s the final score plays and fades in, and the stinger starts 1.75 s later.
            // After the score punch and one more second the panel slides back up.
            Delay(3f, () =>
            {
                _soundManager.PlayClip("StageCompleteScoreCountUpFinalScore");

                Delay(1.75f, () =>
                {
                    _stageCompletedStinger = _soundManager.PlayStinger("StageCompleteProgressToGift");
                    if (_stageCompletedStinger != null)
                    {
                        _stageCompletedStinger.DOFade(0, 1).From();
                    }
                });

                _stageCompletedFeedbackTotalScoreLabel.DOFade(1, 0.4f).OnComplete(() =>
                    _stageCompletedFeedbackTotalScoreLabel.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.7f, 2)
                        .OnComplete(() =>
                        {
                            Delay(1, () =>
                            {
                                _stageCompletedFeedback.DOAnchorPosY(SafeAreaTopOffset, 0.6f)
                                    .SetEase(Ease.InOutCubic);
                                _soundManager.PlayClip("ScoreScoreOut");
                            });
                        }));

                if (data.StageSession.Stage.IsTutorial)
                {
                    Delay(2, () => { ShowButtonFx(false); });
                }

                // The up button is enabled and pulses endlessly, inviting the player toward the
                // gift; GiftHitByLift kills the pulse.
                ToggleThrustUpButton(true);
                _gameManager.CurrentLift.Visual.ShowMoveUpArrow();
                _thrustUpButton.transform
                    .DOPunchScale(new Vector3(0.125f, 0.125f), 0.85f, 1, 0f).SetEase(Ease.OutQuad)
                    .SetLoops(-1);
            });
        }

        private void GiftAreaReached(GiftItem gift)
        {
            _gameManager.CurrentLift.Visual.HideMoveUpArrow();
        }

        /// <summary>
        /// Fades the stinger out, stops the up-button pulse, disables thrust and keeps the spin
        /// sound so ShowClaimButton can stop it.
        /// </summary>
        private void GiftHitByLift(GiftItem gift)
        {
            if (_stageCompletedStinger != null)
            {
                _stageCompletedStinger.DOFade(0, 0.2f).OnComplete(() => { _stageCompletedStinger.Stop(); });
            }

            KillThrustTween();

            ToggleThrustUpButton(false, false);
            _giftBackground.DOFade(1, 0.75f).SetDelay(0.5f);
            _giftSpinAudioSource = _soundManager.PlayClip("StageCompleteGiftSpin");
        }

        /// <summary>
        /// Chooses the reward text and claim-button height. A lift reward takes precedence over
        /// coins. The button rests at -260 by default, -490 for a lift and -665 for coins, and the
        /// double-coins button only shows for coins without a lift.
        /// </summary>
        private void ShowClaimButton(GiftItem gift)
        {
            if (_giftSpinAudioSource != null)
            {
                _giftSpinAudioSource.Stop();
            }

            _soundManager.PlayClip("StageCompleteGiftOpen");

            var head = string.Empty;
            var sub = string.Empty;
            var newY = -260f;
            var liftToClaim = _gameManager.GetActualLiftToClaim(gift.Pickup);

            _doubleCoinsButton.transform.parent.transform.gameObject.SetActive(gift.Pickup.AwardedCoins > 0 &&
                                                                               liftToClaim == null);
            if (liftToClaim != null)
            {
                head = LocalizationManager.GetTranslation("Lifts/Lift" + liftToClaim.Id + "Name");
                sub = LocalizationManager.GetTranslation("Lifts/Lift" + liftToClaim.Id + "Description");
                ShowRewardLabel(head, sub);
                newY = -490;
            }
            else if (gift.Pickup.AwardedCoins > 0)
            {
                head = gift.Pickup.AwardedCoins + " " + ScriptLocalization.CoinStore.Coins;
                sub = ScriptLocalization.GamePanel.CoinsSubLabel;
                newY = -665;
                // Watching the ad reports back to HandleDoubleUpAdResult with the session that
                // requested it.
                _doubleCoinsButton.SafeAddListenerWithTap(() =>
                {
                    _adsManager.ShowAd(_gameManager.StageSession,
                        (relatedSession, result) => { HandleDoubleUpAdResult(gift.Pickup, relatedSession, result); },
                        true);
                });
                ShowRewardLabel(head, sub);
            }

            _claimGiftCanvasGroup.gameObject.SetActive(true);
            _claimGiftButtonRect.DOAnchorPosY(newY, 0f);
            // The claim listener is added only after the button has faded in, so it cannot be
            // tapped mid-fade. It passes the doubled flag and the lift to claim.
            _claimGiftCanvasGroup.DOFade(1, 0.5f).SetDelay(1).OnComplete(() =>
            {
                _claimGiftButton.SafeAddListenerWithTap(() =>
                {
                    gift.Claim(_isDoubled, liftToClaim);
                    _claimGiftCanvasGroup.interactable = false;
                });
                _claimGiftCanvasGroup.interactable = true;
            });
        }

        /// <summary>
        /// A finished ad moves the claim button to -335, hides the double button, sets _isDoubled
        /// and counts the label up, for example from 50 to 100 coins. Failed or skipped ads show an
        /// error popup, and other results do nothing.
        /// </summary>
        private void HandleDoubleUpAdResult(IGift gift, IStageSession relatedSession, ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    _claimGiftButtonRect.DOAnchorPosY(-335, 0f);
                    _doubleCoinsButton.transform.parent.transform.gameObject.SetActive(false);
                    _isDoubled = true;
                    _newGiftLabel.CountLabelToValue(gift.AwardedCoins, gift.AwardedCoins * 2, 1f, 0.4f, true, false, string.Empty, " " + ScriptLocalization.CoinStore.Coins);
                    Delay(0.4f, () =>
                    {
                        AudioSource sfx = _soundManager.PlayClip("CounterUp");
                        Delay(0.85f, () =>
                        {
                            if (sfx != null)
                            {
                                sfx.Stop();
                            }
                            _soundManager.PlayClip("CounterUpEnd");
                        });
                        _analyticsManager.ReportAdWatchToDoubleGift(gift.AwardedCoins, relatedSession.Stage);
                    });
                    break;
                case ShowResult.Failed:
                case ShowResult.Skipped:
                    _screenManager.ShowPopup<GenericPopup>().Init(ScriptLocalization.Popups.AdsFailedHead,
                        ScriptLocalization.Popups.AdsTFailedext, null, ScriptLocalization.Popups.IAPSuccessButton);
                    break;
            }
        }

        private void ShowRewardLabel(string head, string sub)
        {
            _newGiftLabel.gameObject.SetActive(true);
            _newGiftLabel.text = head;
            _newGiftSubLabel.text = sub;
            ShowRewardLabelAnim();
        }

        [UsedImplicitly]
        private void Update()
        {
            // Escape, which Unity also raises for the Android back button, presses pause only when
            // the pause button is fully shown, the screen is interactive and no popup is open.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (_pauseCanvasGroup.alpha > .9f && _screenManager.CanvasGroup.interactable && !_screenManager.IsShowingAnyPopup())
                {
                    _pauseButton.onClick.Invoke();
                }
            }   
        }

        /// <summary>
        /// The headline pops from zero to an overshoot of (2, 1.8) and back to 1 within 0.5 s. It
        /// swings from -30° to 15° and settles at 0, while the sub-label fades in after 0.5 s.
        /// </summary>
        private void ShowRewardLabelAnim()
        {
            _newGiftSubLabel.alpha = 0;
            _newGiftSubLabel.DOFade(1, 1).SetDelay(0.5f);
            _newGiftCanvasGroup.DOFade(1, 0);
            _newGiftLabel.transform.localScale = Vector3.zero;

            _newGiftLabel.transform.DOScale(new Vector3(2, 1.8f, 1f), 0.25f).OnComplete(() =>
            {
                _newGiftLabel.transform.DOScale(Vector3.one, 0.25f);
            });

            _newGiftLabel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -30));
            _newGiftLabel.transform.DOLocalRotate(new Vector3(0, 0, 15), 0.25f)
                .OnComplete(() =>
                {
                    _newGiftLabel.transform.DOLocalRotate(Vector3.zero, .25f).SetEase(Ease.InOutBounce);
                });
        }

        /// <summary>
        /// Hides the claim UI and shrinks the mask to 0.03 over 0.5 s. Afterwards the blacker turns
        /// opaque and the gift background clears; Show restores the mask scale for the next stage.
        /// </summary>
        private void StageOutroCompleted(StageOutroCompletedData data)
        {
            _claimGiftCanvasGroup.interactable = false;
            _claimGiftCanvasGroup.DOFade(0, 0.3f);
            _claimGiftCanvasGroup.gameObject.SetActive(false);

            _isDoubled = false;
            _newGiftCanvasGroup.DOFade(0, 0.3f).OnComplete(() =>
            {
                _newGiftLabel.gameObject.SetActive(false);
            });

            _invertedMaskGO.transform.DOScale(0.03f, 0.5f).SetDelay(0.2f).OnComplete(() =>
            {
                _blacker.SetAlpha(1);
                _giftBackground.SetAlpha(0);
            });
        }

        private void ObjectiveLoaded(ObjectiveLoadedData data)
        {
            // The coin tally is hidden in tutorial stages.
            _coinTally.SetActive(!data.StageSession.Stage.IsTutorial);

            // Objectives that hide the pause or steering buttons skip the window and resume
            // straight away.
            if (! data.StageSession.CurrentObjective.Objective.ShowPauseButton ||
                ! data.StageSession.CurrentObjective.Objective.ShowSteeringButtons)
            {
                _gameManager.Resume();
                return;
            }
            
            // The window waits 2 s except for level 1, revived objectives and skips. A skip uses
            // 0.2 s and stops any running hide routine, which will be restarted for the new
            // window.
            var delay = data.LevelNumber == 1 ? 0f : 2f;
            if (data.StageSession.CurrentObjective.WasRevived)
            {
                delay = 0f;
            }

            if (_userSkippingObjective)
            {
                StopCoroutine(HideDisplayAsync);
                delay = 0.2f;
            }

            ShowObjectiveWindow(delay, data);
        }

        private void ShowObjectiveWindow(float initialDelay, ObjectiveLoadedData data)
        {
            _skipObjectiveButton.interactable = false;
            _hideObjectiveWindowButton.interactable = false;
            _hideObjectiveWindowButton.gameObject.SetActive(true);

            _skipObjectiveCanvasGroup.alpha = 0;
            _skipObjectiveCanvasGroup.gameObject.SetActive(false);
            _animatedAdRect.DOAnchorPosY(-540, 0);

            // The ad area starts collapsed when there was no previous objective or the previous
            // one showed no ad.
            if (_gameManager.Session.CurrentStage.PreviousObjective != null)
            {
                if (!_gameManager.Session.CurrentStage.PreviousObjective.Objective.ShowSlappyAd)
                {
                    _adAndObjectiveLayoutElement.preferredHeight = 0;
                }
            }
            else
            {
                _adAndObjectiveLayoutElement.preferredHeight = 0;
            }

            // Skipping is offered only on stages completed before, never on the last objective,
            // and not mid-skip. In that last case HideDisplayAsync offers it later.
            if (_gameManager.UserStats.HasCompletedStage(data.StageSession.Stage) &&
                !data.StageSession.CurrentObjective.IsLastObjective && !_userSkippingObjective)
            {
                _skipObjectiveCanvasGroup.DOFade(1, 0.2f).SetDelay(initialDelay).OnStart(() =>
                    {
                        _skipObjectiveButtonLabel.text = data.Objective.SkipCost.ToString();
                        _skipObjectiveCanvasGroup.gameObject.SetActive(true);
                    })
                    .OnComplete(() =>
                        _skipObjectiveButton.interactable = true);
            }

            //animate ad
            if (data.Objective.ShowSlappyAd && !_gameManager.UserStats.AdsDisabled)
            {
                // Random.Range with integer bounds excludes the maximum, so any sprite in the list
                // can be chosen.
                _slappyAdsHeroImage.sprite = _slappyAdsImages[Random.Range(0, _slappyAdsImages.Count)];

                _adAndObjectiveLayoutElement.DOPreferredSize(
                    new Vector2(_adAndObjectiveLayoutElement.preferredWidth, 510f), 1f).SetEase(Ease.InOutSine);
                // The ad area grows to 510 units and the ad slides in after 2.4 s, offset by the
                // safe-area parent's position.
                _animatedAdRect.DOAnchorPosY(0 - SafeAreaParent.anchoredPosition.y, 0.6f).SetEase(Ease.InOutSine)
                    .SetDelay(2.4f);
            }
            else
            {
                _adAndObjectiveLayoutElement.DOPreferredSize(
                    new Vector2(_adAndObjectiveLayoutElement.preferredWidth, 0), 1f).SetEase(Ease.InOutSine);
                _animatedAdRect.DOAnchorPosY(-540, 0.7f).SetEase(Ease.InOutSine).SetDelay(2);
            }

            //animate black overlay
            _objectiveWindowBackgroundFade.DOFade(0.75f, 0.25f).SetDelay(initialDelay).OnComplete(() =>
            {
                PopulateAndAnimateObjectiveWindow(data);
            });

            // When the window finishes sliding in, the pause button is locked, the top bar is
            // built and the hide timer starts.
            _objectiveWindowRectTransform.DOAnchorPosY(0, 0.55f).SetDelay(initialDelay + 0.25f)
                .SetEase(Ease.OutBack)
                .OnComplete(() =>
                {
                    _pauseCanvasGroup.interactable = false;
                    PopulateTopBar(data);
                    StartCoroutine(HideDisplayAsync);
                });

            _objectiveWindowCanvasGroup.DOFade(1, 0.25f).SetDelay(initialDelay + 0.25f);
        }

        private void PopulateAndAnimateObjectiveWindow(ObjectiveLoadedData data)
        {
            _objectiveWindowStageNameLabel.SetText(LocalizationManager.GetTranslation("Stages/" + data.StageSession.Stage.Id));
            _objectiveWindowProgressLabel.text = data.StageProgressionLabel;
            // After a skip the sections faded out by ResetObjectiveWindowOnSkip fade back in and
            // the slider animates to its new value. The rewind effect is removed 0.5 s later.
            if (_userSkippingObjective)
            {
                _objectiveWindowProgressLabel.DOFade(1, 0.3f);
                _objectiveWindowPassengersCanvas.DOFade(1, 0.2f);
                _objectiveWindowsLifeAndTimeCanvas.DOFade(1, 0.2f);
                _rewindCanvas.DOFade(0, 0.3f).SetDelay(0.5f).OnComplete(() =>
                {
                    _rewindController.enabled = false;
                    _skipProgressBarParticles.Stop();
                });
                // Progress is remapped from the 0–1 range into 0.1–0.97 before it drives the
                // slider.
                _objectiveWindowProgressSlider.DOValue(data.StageProgression.RemapValue(0, 1, .1f, .97f, false, true),
                    1.5f);
            }
            else
            {
                _objectiveWindowProgressSlider.value = data.StageProgression.RemapValue(0, 1, .1f, .97f, false, true);
            }

            // An objective with both limits uses the combined group, otherwise the time-only
            // group. Either counts from 0 to MaxTime after 0.5 s.
            if (data.Objective.HasTimeLimit && data.Objective.HasLifeLimit)
            {
                _objectiveWindowTimeAndLifeTimeLabel.SetText("00");
                _objectiveWindowTimeAndLifeGO.SetActive(true);
                _objectiveWindowTimeAndLifeTimeLabel.CountLabelToValue(0, data.Objective.MaxTime, 0.7f, 0.5f, false);
            }
            else if (data.Objective.HasTimeLimit)
            {
                _objectiveWindowTimeOnlyTimeLabel.SetText("00");
                _objectiveWindowTimeOnlyGO.SetActive(true);
                _objectiveWindowTimeOnlyTimeLabel.CountLabelToValue(0, data.Objective.MaxTime, 0.7f, 0.5f, false,
                    onUpdate: () => { _soundManager.PlayClip("TimerCountUp"); });
            }

            // Hearts pop in from 0.3 s, 0.15 s apart, each with a numbered sound: 1 for the first,
            // 2 for the second, and so on.
            var initialDelay = 0.3f;
            if (data.Objective.HasLifeLimit)
            {
                _objectiveWindowLifeParent.parent.gameObject.SetActive(true);
                for (var i = 0; i < data.Objective.MaximumDeathCount; i++)
                {
                    var life = Instantiate(_objectiveWindowLifePrefab);
                    life.transform.SetParent(_objectiveWindowLifeParent, false);
                    life.name = "life";

                    var index = i;
                    life.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.35f, 3, 1).SetEase(Ease.InOutSine)
                        .SetDelay(initialDelay)
                        .OnStart(() =>
                            _soundManager.PlayClip("ObjectivePopUpHeartAppear" + (index + 1).ToString())
                        );
                    initialDelay += 0.15f;
                }
            }

            // Passengers pop in from 1.2 s, 0.25 s apart, again with numbered sounds.
            initialDelay = 1.2f;
            var requirements = data.Requirements.ToArray();
            for (var i = 0; i < requirements.Count(); i++)
            {
                var requirement = requirements[i];
                var passenger = Instantiate(_objectiveWindowPassengerPrefab);
                passenger.transform.SetParent(_objectiveWindowPassengerParent.transform, false);
                passenger.name = "Passenger";
                var uiPassenger = passenger.transform.GetComponent<LevelInfoPassenger>();

                uiPassenger.Image.sprite = requirement.Profile.NormalSprite;
                uiPassenger.CountLabel.text = requirement.Count.ToString();
                var passengerSettup = uiPassenger.PassengerSetups.FirstOrDefault(c =>
                    c.Type == requirement.Type.Id);
                // A passenger type with no matching setup in the prefab throws, stopping the
                // window from filling.
                if (passengerSettup == null)
                {
                    throw new InvalidOperationException(string.Format("No UIPassengerSetup found for: {0}",
                        requirement.Type.Id));
                }

                uiPassenger.Layout.preferredWidth = passengerSettup.Size;
                uiPassenger.Layout.minWidth = passengerSettup.Size;

                var index = i;
                uiPassenger.transform
                    .DOPunchScale(new Vector3(0.5f, 0.5f, 1), 0.35f, 3, 1)
                    .SetEase(Ease.InOutSine)
                    .SetDelay(initialDelay)
                    .OnStart(
                        () =>
                        {
                            _soundManager.PlayClip("ObjectivePopUpValdaroAppear" + (index + 1)
                                .ToString());
                        }
                    );

                initialDelay += 0.25f;
            }

            // The hide button becomes usable once the last passenger has popped. With 3 passengers
            // that is 1.2 + 3 × 0.25 = 1.95 s. It is left locked during a skip.
            Delay(initialDelay, () =>
            {
                if (!_userSkippingObjective)
                {
                    _hideObjectiveWindowButton.interactable = true;
                }
            });
        }

        /// <summary>
        /// Hides the timer and destroys the spawned hearts and passengers, keeping _uiPassengers in
        /// step with the children.
        /// </summary>
        private void ClearTopBar()
        {
            _uiPassengers.Clear();

            _timeSecLabel.transform.parent.gameObject.SetActive(false);
            _topBarPassengerParent.DestroyAllChildren(true);
            _topBarLivesParent.DestroyAllChildren(true);
        }

        /// <summary>
        /// Rebuilds the top bar for a new objective. The timer shows only with a time limit, and
        /// lives and passengers only when the player can fail.
        /// </summary>
        private void PopulateTopBar(ObjectiveLoadedData data)
        {
            _timerColorChanged = false;
            _timePrefix = string.Empty;

            ClearTopBar();


            _timeSecLabel.transform.parent.gameObject.SetActive(data.Objective.HasTimeLimit);
            _lifeAndPassengerPanel.SetActive(data.Objective.PlayerCanFail);

            // Hearts at or beyond the remaining count are consumed and moved to the front. With a
            // limit of 3 and 1 life left, the order is [consumed, consumed, filled], so the last
            // child is the filled one.
            for (var i = 0; i < data.Objective.MaximumDeathCount; i++)
            {
                var life = Instantiate(_livesPrefab);
                life.transform.SetParent(_topBarLivesParent, false);
                life.name = "life";
                if (i >= data.RemainingLives)
                {
                    var uiLife = life.GetComponent<UILife>();
                    uiLife.Consumed = true;
                    uiLife.FillImage.SetAlpha(0);
                    life.transform.SetAsFirstSibling();
                }
            }

            if (data.RemainingLives == 1)
            {
                _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform
                    .DOPunchScale(new Vector3(0.1f, 0.1f, 1), 0.6f, 7, 1)
                    .SetDelay(0.65f).OnComplete(() =>
                        _topBarLivesParent.GetChild(_topBarLivesParent.childCount - 1).transform.DORestart());
            }

            foreach (var r in data.Requirements)
            {
                var passenger = Instantiate(_passengerPrefab);
                passenger.transform.SetParent(_topBarPassengerParent, false);
                // Passenger widgets are named profile/type, and each keeps the count that
                // PassengersSaved decrements.
                passenger.name = r.Profile.Id + "/" + r.Type.Id;
                var uiP = passenger.GetComponent<UIPassenger>();
                uiP.Profile = r.Profile;
                uiP.Type = r.Type;
                uiP.CountLabel.text = r.Count.ToString();
                uiP.TypeImage.sprite = r.Profile.NormalSprite;
                uiP.Count = r.Count;
                var passengerSettup = uiP.PassengerSetups.FirstOrDefault(c => c.Type == uiP.Type.Id);
                if (passengerSettup == null)
                {
                    throw new InvalidOperationException(string.Format("No UIPassengerSetup found for: {0}",
                        uiP.Type.Id));
                }

                uiP.Layout.preferredWidth = passengerSettup.Size;
                uiP.Layout.minWidth = passengerSettup.Size;
                _uiPassengers.Add(uiP);
            }
        }

        /// <summary>
        /// Keeps the objective window up until five seconds pass or the hide button is tapped. It
        /// then hides the window, brings in the top bar and controls, and resumes the game.
        /// </summary>
        private IEnumerator HideDisplayAsync()
        {
            var start = Time.time;

            // During a skip the skip button returns 2.2 s later for the newly loaded objective,
            // unless that objective is the last.
            if (_userSkippingObjective && !_gameManager.Session.CurrentStage.CurrentObjective.IsLastObjective)
            {
                Delay(2.2f, () =>
                {
                    if (_gameManager.Session.CurrentStage.CurrentObjective.IsLastObjective)
                    {
                        return;
                    }

                    _skipObjectiveButtonLabel.text =
                        _gameManager.Session.CurrentStage.CurrentObjective.Objective.SkipCost.ToString();
                    _skipObjectiveCanvasGroup.gameObject.SetActive(true);
                    _skipObjectiveCanvasGroup.DOFade(1, 0.2f).OnComplete(() =>
                    {
                        _skipObjectiveButton.interactable = true;
                        _hideObjectiveWindowButton.interactable = true;
                    });
                });
            }

            while (true)
            {
                // Time.time is scaled time, so the five seconds are counted in game time.
                var elapsed = Time.time - start;
                if (elapsed > 5 || _hideObjectiveWindowUserInput)
                {
                    break;
                }

                yield return null;
            }

            // Clears the window's input flags before play resumes, so a leftover tap cannot close
            // the next window.
            _hideObjectiveWindowButton.gameObject.SetActive(false);
            _hideObjectiveWindowButton.interactable = false;
            _hideObjectiveWindowUserInput = false;
            _skipObjectiveButton.interactable = false;

            if (_gameManager.StageSession.CurrentObjective.Objective.ShowPauseButton)
            {
                TogglePauseButton(true, true);
            }

            ToggleThrustUpButton(true, true);
            ToggleThrustDownButton(true, true);

            _animatedAdRect.DOAnchorPosY(-540, 0.5f);
            _toplistRectTransform.DOAnchorPosY(-280, 0.75f).SetEase(Ease.OutBounce);
            _objectiveWindowRectTransform.DOAnchorPosY(200, 0.55f).SetEase(Ease.OutBack);
            _objectiveWindowCanvasGroup.DOFade(0, 0.25f).OnComplete(ResetObjectiveWindow);
            _objectiveWindowBackgroundFade.DOFade(0, 0.25f).OnComplete(() => { _pauseCanvasGroup.interactable = true; });
            // Lets tutorial timers tick from here on; SessionUpdate ignores them until now.
            _timerUpdateEnabled = true;

            // Restarts the last-life border for objectives that begin on a single life.
            if (_gameManager.Session.CurrentStage.CurrentObjective.RemainingLives == 1)
            {
                FlashBorder(FlasherMode.LastLife);
            }

            _gameManager.Resume();
        }

        /// <summary>
        /// Fades and empties the window's sections while the window itself stays on screen for the
        /// next objective.
        /// </summary>
        private void ResetObjectiveWindowOnSkip()
        {
            _objectiveWindowProgressLabel.DOFade(0, 0.3f);
            _objectiveWindowPassengersCanvas.DOFade(0, 0.3f);
            _objectiveWindowsLifeAndTimeCanvas.DOFade(0, 0.2f);
            _objectiveWindowTimeOnlyGO.SetActive(false);
            _objectiveWindowTimeAndLifeGO.SetActive(false);
            _objectiveWindowLifeParent.parent.gameObject.SetActive(false);
            _objectiveWindowPassengerParent.DestroyAllChildren(true);
            _objectiveWindowLifeParent.DestroyAllChildren(true);
        }

        /// <summary>
        /// Runs after the window fades out. It parks the window at y -200, ready for
        /// ShowObjectiveWindow to slide it to 0, empties its contents and ends any skip state.
        /// </summary>
        private void ResetObjectiveWindow()
        {
            _objectiveWindowTimeOnlyGO.SetActive(false);
            _objectiveWindowTimeAndLifeGO.SetActive(false);
            _objectiveWindowLifeParent.parent.gameObject.SetActive(false);
            _objectiveWindowTimeAndLifeTimeLabel.SetText("00");
            _objectiveWindowTimeOnlyTimeLabel.SetText("00");

            _objectiveWindowRectTransform.anchoredPosition = new Vector2(0, -200);
            _objectiveWindowCanvasGroup.alpha = 0;
            _objectiveWindowRectTransform.DOKill();
            _objectiveWindowCanvasGroup.DOKill();

            _objectiveWindowPassengerParent.transform.DestroyAllChildren(true);
            _objectiveWindowLifeParent.transform.DestroyAllChildren(true);
            _userSkippingObjective = false;
        }

        /// <summary>
        /// Pops and fades the label in after initDelay, then scales it to 3.5 and fades it out at
        /// readDur + initDelay. With the defaults it enters at 0.5 s and leaves at 1.3 s.
        /// </summary>
        private void ShowFeedback(string text, TextMeshProUGUI label, float initDelay = 0.5f, float inDur = 0.35f,
            float readDur = 0.8f, bool playTextOut = true)
        {
            label.transform.DOKill();
            label.DOKill();
            label.transform.localScale = Vector3.one;
            label.SetText(text);

            label.alpha = 0;
            label.transform.DOPunchScale(new Vector3(0.5f, 0.5f, 0.5f), inDur, 10, 1).SetDelay(initDelay);
            label.DOFade(1f, inDur).SetDelay(initDelay);

            var outDelay = readDur + initDelay;
            label.transform.DOScale(3.5f, 0.2f).SetDelay(outDelay);
            label.DOFade(0f, 0.2f).SetDelay(outDelay);
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            // In debug transparent mode the top bar, coin tally and steering area are made
            // invisible, adding a CanvasGroup where none exists. OnDisable sets them back to full
            // alpha.
            if (_screenManager.UseDebugTransparentUI)
            {
                var canvasGroup = _toplistRectTransform.GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = _toplistRectTransform.gameObject.AddComponent<CanvasGroup>();
                }

                canvasGroup.alpha = 0;

                canvasGroup = _coinTally.GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = _coinTally.gameObject.AddComponent<CanvasGroup>();
                }

                canvasGroup.alpha = 0;

                canvasGroup = _steeringButtonsRect.parent.GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = _steeringButtonsRect.parent.gameObject.AddComponent<CanvasGroup>();
                }

                canvasGroup.alpha = 0;
            }
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            if (_screenManager.UseDebugTransparentUI)
            {
                var canvasGroup = _toplistRectTransform.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1;
                }

                canvasGroup = _coinTally.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1;
                }

                canvasGroup = _steeringButtonsRect.parent.GetComponent<CanvasGroup>();
                if (canvasGroup)
                {
                    canvasGroup.alpha = 1;
                }
            }
        }


        /// <summary>
        /// Runs on pointer up and pointer exit for either button, so both sprites reset and any
        /// move stops.
        /// </summary>
        private void ButtonReleased(PointerEventData eventData)
        {
            _downButtonImage.sprite = _downButtonOff;
            _upButtonImage.sprite = _upButtonOff;
            _soundManager.PlayClip("ArrowRelease");
            _gameManager.TriggerHapticFeedback(iOSHapticFeedback.iOSFeedbackType.Rigid);
            _gameManager.ResetMove();
        }

        /// <summary>
        /// ResetMove before the new request keeps a previous direction from carrying over.
        /// </summary>
        private void DownButtonPressed(PointerEventData eventData)
        {
            _downButtonImage.sprite = _downButtonOn;
            _soundManager.PlayClip("ArrowDownPress");
            _gameManager.TriggerHapticFeedback(iOSHapticFeedback.iOSFeedbackType.Rigid);
            _gameManager.ResetMove();
            _gameManager.RequestDownMove();
        }

        private void UpButtonPressed(PointerEventData eventData)
        {
            _upButtonImage.sprite = _upButtonOn;
            _soundManager.PlayClip("ArrowUpPress");
            _gameManager.TriggerHapticFeedback(iOSHapticFeedback.iOSFeedbackType.Rigid);
            _gameManager.ResetMove();
            _gameManager.RequestUpMove();
            ThrustUpButtonPressed.SafeInvoke();
        }

        /// <summary>
        /// Only restarts the down move when the pointer entered the button image itself while input
        /// is held, so a pointer merely hovering does nothing. Entering gives no haptic pulse.
        /// </summary>
        private void DownButtonEnter(PointerEventData eventData)
        {
            if (eventData.pointerEnter != _downButtonImage.gameObject || !Input.anyKey) return;

            _downButtonImage.sprite = _downButtonOn;
            _soundManager.PlayClip("ArrowDownPress");
            _gameManager.ResetMove();
            _gameManager.RequestDownMove();
        }

        private void UpButtonEnter(PointerEventData eventData)
        {
            if (eventData.pointerEnter != _upButtonImage.gameObject || !Input.anyKey) return;

            _upButtonImage.sprite = _upButtonOn;
            _soundManager.PlayClip("ArrowUpPress");
            _gameManager.ResetMove();
            _gameManager.RequestUpMove();
            ThrustUpButtonPressed.SafeInvoke();
        }

        /// <summary>
        /// The tutorial prompt to hold the up button. The audio source is kept so KillThrustTween
        /// can stop it.
        /// </summary>
        private void ShowButtonFx(bool useBackground = true)
        {
            if (useBackground)
            {
                _showhrustUpBackground.DOFade(0.25f, 0.25f);
            }

            _holdLabel.DOFade(1, 0.25f).OnComplete(
                () => _thrustUpParticleSystem.SetActive(true));

            _tutorialArrowAudioSource = _soundManager.PlayClip("TutorialUpArrow");
        }

        /// <summary>
        /// Stops the looping up-button pulse, eases it back to normal size and removes every
        /// tutorial cue.
        /// </summary>
        private void KillThrustTween()
        {
            _thrustUpButton.transform.DOKill();
            _thrustUpButton.transform.DOScale(Vector3.one, 0.5f);
            _showhrustUpBackground.DOFade(0, 0.25f);
            _thrustUpParticleSystem.SetActive(false);
            _holdLabel.DOFade(0, 0.25f);
            if (_tutorialArrowAudioSource != null)
            {
                _tutorialArrowAudioSource.Stop();
            }
        }

        /// <summary>
        /// Tutorial input phase: thrust buttons on and the pause button hidden.
        /// </summary>
        private void ShowTutorialButtons()
        {
            TogglePauseButton(false, false);
            ToggleThrustUpButton(true, true);
            ToggleThrustDownButton(true, true);
        }

        /// <summary>
        /// Hides both thrust buttons and starts an endless pulse on the up button, ready for when
        /// it is shown.
        /// </summary>
        private void HideThrustControls()
        {
            ToggleThrustUpButton(false, false);
            ToggleThrustDownButton(false, false);
            _thrustUpButton.transform.DOPunchScale(new Vector3(0.125f, 0.125f), 0.85f, 1, 0f).SetEase(Ease.OutQuad)
                .SetLoops(-1);
        }

        /// <summary>
        /// Switching off stops input right away. The button only fades out when visible is false;
        /// otherwise its alpha is left as is.
        /// </summary>
        private void TogglePauseButton(bool on, bool visible = true)
        {
            if (on)
            {
                _pauseCanvasGroup.blocksRaycasts = true;
                _pauseButton.interactable = true;
                _pauseCanvasGroup.DOFade(1, 0.3f);
            }
            else
            {
                _pauseCanvasGroup.blocksRaycasts = false;
                _pauseButton.interactable = false;
                if (!visible)
                {
                    _pauseCanvasGroup.DOFade(0, 0.3f);
                }
            }
        }

        /// <summary>
        /// Switching off dims the button to 0.6. When visible is false a fade to 0 is also started
        /// so the button disappears; the down button below works the same way.
        /// </summary>
        private void ToggleThrustUpButton(bool on, bool visible = true)
        {
            if (on)
            {
                _upButtonCanvasGroup.blocksRaycasts = true;
                _thrustUpButton.interactable = true;
                _upButtonCanvasGroup.DOFade(1, 0.3f);
            }
            else
            {
                _upButtonCanvasGroup.blocksRaycasts = false;
                _thrustUpButton.interactable = false;
                _upButtonCanvasGroup.DOFade(0.6f, 0.3f);
                if (!visible)
                {
                    _upButtonCanvasGroup.DOFade(0, 0.3f);
                }
            }
        }

        private void ToggleThrustDownButton(bool on, bool visible = true)
        {
            if (on)
            {
                _downButtonCanvasGroup.blocksRaycasts = true;
                _thrustDownButton.interactable = true;
                _downButtonCanvasGroup.DOFade(1, 0.3f);
            }
            else
            {
                _downButtonCanvasGroup.blocksRaycasts = false;
                _thrustDownButton.interactable = false;
                _downButtonCanvasGroup.DOFade(0.6f, 0.3f);
                if (!visible)
                {
                    _downButtonCanvasGroup.DOFade(0, 0.3f);
                }
            }
        }

        /// <summary>
        /// Left-handed mode anchors the pause button bottom-right at (-115, 94) and steering across
        /// 5–27.5% of the width. Right-handed mode mirrors these to the bottom-left at (115, 94)
        /// and 72.5–95%.
        /// </summary>
        public void FlipControls(bool leftHanded)
        {
            _pauseButtonRect.anchorMin = leftHanded ? new Vector2(1, 0) : new Vector2(0, 0);
            _pauseButtonRect.anchorMax = leftHanded ? new Vector2(1, 0) : new Vector2(0, 0);
            _pauseButtonRect.anchoredPosition = leftHanded ? new Vector2(-115, 94) : new Vector2(115, 94);

            _steeringButtonsRect.anchorMin = leftHanded ? new Vector2(.05f, .075f) : new Vector2(.725f, .075f);
            _steeringButtonsRect.anchorMax = leftHanded ? new Vector2(0.275f, 0.3f) : new Vector2(.95f, 0.3f);
            _steeringLayoutGroup.childAlignment = leftHanded ? TextAnchor.LowerLeft : TextAnchor.LowerRight;
        }

        private void SettingsChanged(IUserSettings settings)
        {
            FlipControls(settings.UseLeftHandedMode);
        }

        #endregion
    }
}
