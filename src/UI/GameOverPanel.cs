/*
 * Runs the game-over screen. Init takes the failure data, reports it, builds a fresh lift
 * selector, shows only the revive buttons that fit the fail reason and the ad and coin
 * permissions, and stages the intro animations. Show fills the retry label, progress slider,
 * checkpoint marker and lift thumbnail from the game manager's stage session. Listeners wired in
 * Start restart, quit through a confirmation popup, revive with coins or a rewarded ad, or slide
 * the lift selector in and out. _liftSelectorShowing and _currentSelectedLift are shared by the
 * selector methods, Show, Hide and the Escape handling in Update.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class GameOverPanel : ScreenBaseOverride
    {
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _gameOverReasonLabel;

        [UsedImplicitly, SerializeField]
        private Button _restartButton;

        [UsedImplicitly, SerializeField]
        private Button _menuButton;

        [UsedImplicitly, SerializeField]
        private Button _changeLiftButton;

        [UsedImplicitly, SerializeField]
        private Button _adLivesButton;

        [UsedImplicitly, SerializeField]
        private Button _coinLivesButton;

        [UsedImplicitly, SerializeField]
        private Button _coinTimeButton;

        [UsedImplicitly, SerializeField]
        private Button _adTimeButton;

        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _coinLivesLabel;

        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _coinTimeLabel;

        [UsedImplicitly, SerializeField]
        private RectTransform _keepGoingTransform;

        [UsedImplicitly, SerializeField]
        private RectTransform _towerTransform;

        [UsedImplicitly, SerializeField]
        private Button _hideLiftSelectorButton;

        [UsedImplicitly, SerializeField]
        private Button _liftSelectorPlayButton;

        [UsedImplicitly, SerializeField]
        private Image _liftSelectorTintImage;

        [UsedImplicitly, SerializeField]
        private LiftSelectorConfiguration _selectorConfig;

        [UsedImplicitly, SerializeField]
        private UnityEngine.Animation _titleAnimation;

        [UsedImplicitly, SerializeField]
        private CanvasGroup _subtitleCanvasGroup;

        [UsedImplicitly, SerializeField]
        private CanvasGroup _noUndergroundCanvasGroup;

        [UsedImplicitly, SerializeField]
        private RectTransform _rightPanelTransform;

        [UsedImplicitly, SerializeField]
        private RectTransform _changeLiftButtonTransform;

        [UsedImplicitly, SerializeField]
        private RectTransform _retryButtonTransform;

        [UsedImplicitly, SerializeField]
        private Slider _progressSlider;

        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _progressLabel;

        [UsedImplicitly, SerializeField]
        private List<Thumb> _liftThumbs;

        [UsedImplicitly, SerializeField]
        private TowerProgressVisualiser _towerProgressVisualiser;

        [UsedImplicitly]
        private IGameManager _gameManager;

        [UsedImplicitly]
        private ValdaroScreenManager _screenManager;

        [UsedImplicitly]
        private ISoundManager _soundManager;

        private IAdsManager _adsManager;

        private AnalyticsManager _analyticsManager;

        private RectTransform _mainMenuRectTransform;

        private RectTransform _hideLiftSelectorRectTransform;

        /// <summary>
        /// Recreated on every Init; ShowLiftSelector, HideLiftSelector and Hide all call into it,
        /// so Init must have run before any of them.
        /// </summary>
        private LiftSelector _liftSelector;

        /// <summary>
        /// Lift whose thumbnail is shown. Show sets it from the game manager, and HideLiftSelector
        /// or Hide replace it with whatever RemoveLift returns when the choice is kept.
        /// </summary>
        private ILiftProfile _currentSelectedLift;

        /// <summary>
        /// True while the selector is slid in. Update, Show and Hide branch on it.
        /// </summary>
        private bool _liftSelectorShowing;

        /// <summary>
        /// Pairs a lift id with the thumbnail object that UpdateLiftButton activates when that id
        /// matches the selected lift.
        /// </summary>
        [Serializable]
        public class Thumb
        {
            [LiftId]
            public string LiftId;

            public GameObject ThumbGameObject;
        }

        [UsedImplicitly]
        private void Start()
        {
            _restartButton.SafeAddListenerWithTap(() =>
            {
                // From the second restart on (CurrentRestarts 2 or more), when ads are not
                // disabled and the game constant allows it, an ad plays first and
                // HandleForcedAdResult restarts afterwards; with CurrentRestarts at 1 the restart
                // happens at once.
                if (_gameManager.UserStats.CurrentRestarts >= 2 && !_gameManager.UserStats.AdsDisabled && ContentManager.GameConstants.UseAdsEveryXRestart)
                {
                    _adsManager.ShowAd(_gameManager.StageSession, HandleForcedAdResult);
                }
                else
                {
                    Restart();
                }
            });

            _menuButton.SafeAddListenerWithBackTap(() =>
            {
                var popup = _screenManager.ShowPopup<GenericPopup>();
                // The cancel text goes on the submit button, which has no action. The OK text goes
                // on the back button, whose cancelAction performs the quit.
                popup.Init(
                    ScriptLocalization.Popups.QuitGameHead,
                    ScriptLocalization.Popups.QuitGameUnsavedText, 
                    ScriptLocalization.Popups.QuitGameCancelButton,
                    ScriptLocalization.Popups.QuitGameOKButton,
                    null,
                    () =>
                    {
                        // Reads the stage and objective from the session before QuitCurrentGame
                        // runs.
                        _analyticsManager.ReportQuit(true, _gameManager.StageSession.Stage, _gameManager.StageSession.CurrentObjective.Objective);
                        _gameManager.QuitCurrentGame();
                        NavigateTo<SelectionPanel>();
                        _soundManager.PlayClip("PauseQuit");
                    });
            });

            // Passing false adopts the lift the selector returns from RemoveLift.
            _liftSelectorPlayButton.SafeAddListenerWithBackTap(() =>
            {
                HideLiftSelector(false);
            });

            _changeLiftButton.SafeAddListenerWithTap(ShowLiftSelector);
            // Passing true discards the selector's choice and reapplies _currentSelectedLift.
            _hideLiftSelectorButton.SafeAddListenerWithBackTap(() =>
            {
                HideLiftSelector(true);
            });

            _coinLivesButton.SafeAddListenerWithTap(() =>
            {
                // When TryRevive refuses the coin revive, the coin store opens instead of the HUD.
                if (_gameManager.TryRevive(ReviveMethod.UseCoins))
                {
                    var session = _gameManager.Session;
                    var stageSession = session.CurrentStage;

                    _analyticsManager.ReportSpendCoinsToPlayOn(stageSession.Stage, stageSession.CurrentObjective.Objective, session.CurrentReviveCost);

                    ReviveConfirmed();
                }
                else
                {
                    _soundManager.PlayClip("CoinStoreOpen");
                    _screenManager.ShowScreenNoAudio<CoinStorePanel>();
                }
            });

            // Same flow as the lives button, used when the fail reason is time running out.
            _coinTimeButton.SafeAddListenerWithTap(() =>
            {
                if (_gameManager.TryRevive(ReviveMethod.UseCoins))
                {
                    var session = _gameManager.Session;
                    var stageSession = session.CurrentStage;

                    _analyticsManager.ReportSpendCoinsToPlayOn(stageSession.Stage, stageSession.CurrentObjective.Objective, session.CurrentReviveCost);

                    ReviveConfirmed();
                }
                else
                {
                    _soundManager.PlayClip("CoinStoreOpen");
                    _screenManager.ShowScreenNoAudio<CoinStorePanel>();
                }
            });

            _adLivesButton.SafeAddListenerWithTap(() =>
            {
                _adsManager.ShowAd(_gameManager.StageSession, HandleAdResult, true);
            });

            _adTimeButton.SafeAddListenerWithTap(() =>
            {
                _adsManager.ShowAd(_gameManager.StageSession, HandleAdResult, true);
            });
        }

        /// <summary>
        /// Resets to the first stage and switches to the HUD, then updates the restart stats that
        /// the restart button's CurrentRestarts check reads next time.
        /// </summary>
        private void Restart()
        {
            _gameManager.ResetToFirstStage();
            NavigateTo<HUDPanel>();
            _gameManager.UpdateRestartStats();
        }

        /// <summary>
        /// The ad result is ignored. Restart stats are reset before Restart, which updates them
        /// again, so the forced-ad condition has to build up anew.
        /// </summary>
        private void HandleForcedAdResult(IStageSession session, ShowResult result)
        {
            _gameManager.ResetRestartStats();
            Restart();
        }

        [UsedImplicitly]
        private void Update()
        {
            // Escape only acts while the screen's canvas group is interactable and no popup is
            // open. It closes an open selector and keeps the current lift; otherwise it acts like
            // the menu button and opens the quit popup.
            if (Input.GetKeyDown(KeyCode.Escape) && _screenManager.CanvasGroup.interactable && !_screenManager.IsShowingAnyPopup())
            {
                if (_liftSelectorShowing)
                {
                    HideLiftSelector(true);
                }
                else
                {
                    _menuButton.onClick.Invoke();
                }
            }
        }

        /// <summary>
        /// Caches the services that the Start listeners, Init and Show use, plus the rect
        /// transforms that the selector slide animates.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            _gameManager = this.GetGameManager();
            _adsManager = this.GetAdsManager();
            _analyticsManager = this.GetAnalyticsManager();
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();

            _mainMenuRectTransform = _menuButton.GetComponent<RectTransform>();
            _hideLiftSelectorRectTransform = _hideLiftSelectorButton.GetComponent<RectTransform>();
        }

        private void ReviveConfirmed()
        {
            NavigateTo<HUDPanel>();
        }

        private void ShowLiftSelector()
        {
            // Blocks input on the screen during the slide; while this is false, Update's Escape
            // check also does nothing.
            _screenManager.CanvasGroup.interactable = false;

            const float duration = 0.5f;
            var ease = Ease.InSine;

            // Half-second slide: the tower drops to y -2500, the keep-going panel moves to x 900,
            // the menu button to x -116 and the hide button to x 10. HideLiftSelector moves them
            // back to 0, 0, 116 and -345.
            _liftSelectorTintImage.DOFade(0.6f, duration);
            _keepGoingTransform.DOAnchorPosX(900f, duration).SetEase(ease);
            _towerTransform.DOAnchorPosY(-2500f, duration).SetEase(ease);
            _mainMenuRectTransform.DOAnchorPosX(-116f, duration).SetEase(ease);
            _hideLiftSelectorRectTransform.DOAnchorPosX(10f, duration).SetEase(ease);

            _liftSelectorShowing = true;
            _liftSelector.InitLifts(0f, false, _currentSelectedLift);

            _noUndergroundCanvasGroup.DOFade(1f, duration);
        }

        /// <param name="keepCurrentLift">Resets to the currently selected lift, instead of the default lift in GameManager</param> 
        private void HideLiftSelector(bool keepCurrentLift)
        {
            // Eases out over the same half second that ShowLiftSelector eases in.
            const float duration = 0.5f;
            var ease = Ease.OutSine;

            _screenManager.CanvasGroup.interactable = false;

            _liftSelectorShowing = false;
            _liftSelectorTintImage.DOFade(0f, duration);
            _towerTransform.DOAnchorPosY(0f, duration).SetEase(ease);
            _keepGoingTransform.DOAnchorPosX(0f, duration).SetEase(ease);
            _mainMenuRectTransform.DOAnchorPosX(116f, duration).SetEase(ease);
            _hideLiftSelectorRectTransform.DOAnchorPosX(-345f, duration).SetEase(ease);

            // Stops every coroutine running on this component.
            StopAllCoroutines();

            _liftSelector.HideSelectorUI();

            // The play button path (false) takes the lift chosen in the selector. The back path
            // (true) drops it and pushes the previously selected lift back to the game manager.
            if (!keepCurrentLift)
            {
                _currentSelectedLift = _liftSelector.RemoveLift();
            }
            else
            {
                _liftSelector.RemoveLift();
                _gameManager.SetCurrentLift(_currentSelectedLift, false);
            }

            _noUndergroundCanvasGroup.DOFade(0f, duration);
            // Refreshes the thumbnail for whichever lift ended up selected.
            UpdateLiftButton();
        }

        private void HandleAdResult(IStageSession relatedSession, ShowResult result)
        {
            // Only a finished ad counts. If TryRevive still refuses, nothing happens. Any other
            // result shows a popup whose submit text is null, so only the back button, labelled
            // with the IAP success text, is visible.
            if (result == ShowResult.Finished)
            {
                if (_gameManager.TryRevive(ReviveMethod.WatchedAd))
                {
                    ReviveConfirmed();
                    // Reports with the session handed back by the ads manager, after the switch to
                    // the HUD.
                    _analyticsManager.ReportWatchAdToPlayOn(relatedSession.Stage, relatedSession.CurrentObjective.Objective);
                }
            }
            else
            {
                var popup = _screenManager.ShowPopup<GenericPopup>();
                popup.Init(ScriptLocalization.Popups.AdsFailedHead, ScriptLocalization.Popups.AdsTFailedext,
                    null, ScriptLocalization.Popups.IAPSuccessButton);
            }
        }

        private void UpdateLiftButton()
        {
            // Every thumb is hidden first, then any thumb whose LiftId equals the selected lift's
            // id is shown. If none match, no thumb is visible.
            foreach (var thumb in _liftThumbs)
            {
                thumb.ThumbGameObject.SetActive(false);

                if (thumb.LiftId == _currentSelectedLift.Id)
                {
                    thumb.ThumbGameObject.SetActive(true);
                }
            }
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);

            // On back navigation with the selector still flagged as open, the slide-in runs again
            // to restore it.
            if (isBackNav && _liftSelectorShowing)
            {
                ShowLiftSelector();
            }

            // The stinger plays only on forward navigation, not when returning to this screen.
            if (!isBackNav)
            {
                _soundManager.PlayStinger("GameOverMenu");
            }

            var retryButtonText = _retryButtonTransform.GetComponentInChildren<TextMeshProUGUI>();
            if (retryButtonText != null)
            {
                // The localization key is "Stages/" followed by the stage id.
                retryButtonText.text = LocalizationManager.GetTranslation("Stages/" + _gameManager.StageSession.Stage.Id);
            }

            // progress panel setup
            var objective = _gameManager.StageSession.CurrentObjective.Objective;
            var stage = _gameManager.StageSession.Stage;
            // Squeezes the objective share into 0.1–0.97 of the slider; with a linear remap, 0
            // gives 0.1, 0.5 gives 0.535 and 1 gives 0.97.
            _progressSlider.value = stage.GetPercentageOfObjective(objective).RemapValue(0f, 1f, 0.1f, 0.97f);
            _progressLabel.text = stage.GetProgressLabelText(objective);

            foreach (var stageToggle in _towerProgressVisualiser.StageToggles)
            {
                // Only the toggle whose stage equals the user's checkpoint stage shows its
                // checkpoint marker.
                stageToggle.CheckpointGameObject.SetActive(stageToggle.Stage == _gameManager.UserStats.CheckpointStage);
            }

            // Each Show resets the selection to the game manager's current lift, undoing any
            // earlier selector choice that was not applied.
            _currentSelectedLift = _gameManager.CurrentLift.Profile;
            UpdateLiftButton();
        }

        public override void Hide(bool wasBack)
        {
            base.Hide(wasBack);

            // Without an open selector there is nothing to tear down.
            if (!_liftSelectorShowing)
            {
                return;
            }

            // Keeps the selector's lift, but leaves _liftSelectorShowing true so that a
            // back-navigation Show reopens the selector.
            _liftSelector.HideSelectorUI();
            _currentSelectedLift = _liftSelector.RemoveLift();
        }

        public void Init(ObjectiveFailedData failedData)
        {
            // report loss
            _analyticsManager.ReportGameOver(failedData);

            // init general setup
            _liftSelector = new LiftSelector(_selectorConfig, _currentSelectedLift, failedData.StageSession.Lift.CurrentLoad);
            // The tint starts transparent and the hide button is snapped off-screen to x -345 with
            // zero duration, matching the closed state that HideLiftSelector animates to.
            _liftSelectorTintImage.SetAlpha(0f);
            _hideLiftSelectorRectTransform.DOAnchorPosX(-345f, 0f);
            // All four revive buttons start hidden; the switch below enables only those that fit
            // the reason and the permissions.
            _coinTimeButton.transform.gameObject.SetActive(false);
            _coinLivesButton.transform.gameObject.SetActive(false);
            _adTimeButton.transform.gameObject.SetActive(false);
            _adLivesButton.transform.gameObject.SetActive(false);
            _liftSelectorShowing = false;

            var reasonText = "";

            // ads
            switch (failedData.Reason)
            {
                case FailReason.TooManyDead:
                    reasonText = ScriptLocalization.GameOverPanel.TooManyDead;

                    if (failedData.CanReviveUsingAds)
                    {
                        _adLivesButton.transform.gameObject.SetActive(true);
                    }

                    if (failedData.CanReviveUsingCoins)
                    {
                        // The n0 format adds group separators; cultures that use a non-breaking
                        // space as the separator get commas instead, so 12500 shows as "12,500".
                        _coinLivesLabel.text = $"{failedData.CurrentReviveCost:n0}".Replace("\u00A0", ",");
                        _coinLivesButton.transform.gameObject.SetActive(true);
                    }
                    break;
                case FailReason.TimeDepleted:
                    reasonText = ScriptLocalization.GameOverPanel.TimeDepleted;

                    if (failedData.CanReviveUsingAds)
                    {
                        _adTimeButton.transform.gameObject.SetActive(true);
                    }

                    if (failedData.CanReviveUsingCoins)
                    {
                        _coinTimeLabel.text = $"{failedData.CurrentReviveCost:n0}".Replace("\u00A0", ",");
                        _coinTimeButton.transform.gameObject.SetActive(true);
                    }
                    break;
                default:
                    // Fallback text for any fail reason without its own case; no revive buttons
                    // are shown.
                    reasonText = "no reason at all";
                    break;
            }

            _gameOverReasonLabel.text = reasonText;

            // ui setup
            AnimationCurve bounceCurve = new AnimationCurve(
                new Keyframe(0f, 0f, 0f, 0f),
                new Keyframe(0.183f, 1.222f, 0f, 0f),
                new Keyframe(0.333f, 0.8f, 0f, 0f),
                new Keyframe(0.517f, 1.034f, 0f, 0f),
                new Keyframe(0.65f, 0.979f, 0f, 0f),
                new Keyframe(0.8f, 1.010f, 0f, 0f),
                new Keyframe(1f, 1f, 0f, 0f));

            // Title and buttons start at zero scale and the subtitle fully transparent, so the
            // delayed tweens below reveal them.
            _titleAnimation.transform.localScale = Vector3.zero;
            _subtitleCanvasGroup.alpha = 0f;
            _changeLiftButtonTransform.localScale = Vector3.zero;
            _retryButtonTransform.localScale = Vector3.zero;

            // The title plays at 0.5 s and the subtitle fades in over 0.5 s starting at 1.3 s.
            Delay(0.5f, () =>
            {
                _titleAnimation.Play();
            });

            _subtitleCanvasGroup.DOFade(1f, 0.5f).SetDelay(1.3f);

            // The right panel snaps to x 1372, waits 1 s, then eases to x 452 over 0.75 s,
            // arriving at 1.75 s.
            var seq = DOTween.Sequence();
            seq.Append(_rightPanelTransform.DOAnchorPosX(1372f, 0f)).
                AppendInterval(1f).
                Append(_rightPanelTransform.DOAnchorPosX(452f, 0.75f).SetEase(Ease.OutCubic));

            // The curve overshoots to 1.222 at 18.3% of the time, dips to 0.8 and settles at 1
            // through smaller swings. The retry button starts 0.1 s after the change-lift button.
            _changeLiftButtonTransform.DOScale(1f, 1f).SetDelay(1.5f).SetEase(bounceCurve);
            _retryButtonTransform.DOScale(1f, 1f).SetDelay(1.6f).SetEase(bounceCurve);
        }
    }
}
