/*
 * Drives the main menu screen where the player picks a lift, starts play and claims a daily coin
 * gift. Initialize resolves the services, Start wires most buttons and keeps the start button
 * disabled until the game manager reports ready, and each Show resets the gift UI and builds a
 * fresh LiftSelector. The gift flow goes from OpenDailyGiftView, optionally through the
 * double-coins ad handled by HandleDoubleUpAdResult, then to ClaimDailyCoin or the back button,
 * both of which end in CleanUpDailyCoin. _showingDailyGift, _isDoubled and _dailyGiftCoin carry
 * state between those steps, and Hide stores the removed lift so a later back-navigation Show can
 * restore it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.UI;
using Fox.Extensions;
using Fox.Helpers;
using I2.Loc;
using Valdaro.Core;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using JetBrains.Annotations;
using Valdaro.Gameplay;
using Valdaro.Visuals;

namespace Valdaro.UI
{
    public class SelectionPanel : ScreenBaseOverride
    {
        #region Editor Properties

        [UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _floorInfoLabel;

        [UsedImplicitly]
        [SerializeField] private Button _startGameButton;

        [UsedImplicitly]
        [SerializeField] private Button _settingsButton;

        [UsedImplicitly]
        [SerializeField] private Button _coinGiftButton;
        
        [UsedImplicitly]
        [SerializeField] private Button _leaderboardButton;
        
        [UsedImplicitly]
        [SerializeField] private Button _noAdsInfoButton;

        [UsedImplicitly]
        [SerializeField] private Button _coinStoreButton;

        /// <summary>
        /// Radial fill showing how far the wait for the next daily gift has progressed, visible
        /// only while no gift is claimable.
        /// </summary>
        [UsedImplicitly]
        [SerializeField] private Image _coinFill;

        [UsedImplicitly]
        [SerializeField] private Image _giftBackground;

        /// <summary>
        /// Indicator shown only while a daily gift can be claimed.
        /// </summary>
        [UsedImplicitly]
        [SerializeField] private GameObject _newGiftAvailable;

        /// <summary>
        /// Instantiated as a child of the game camera each time the gift view opens, and destroyed
        /// in CleanUpDailyCoin.
        /// </summary>
        [UsedImplicitly]
        [SerializeField] private GameObject _dailyGiftPrefab;

        [UsedImplicitly]
        [SerializeField] private CanvasGroup _claimGiftCanvasGroup;

        [UsedImplicitly]
        [SerializeField] private CanvasGroup _dailyGiftLabelCanvasGroup;

        [UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _dailyCoinLabel;

        [UsedImplicitly]
        [SerializeField] private Button _claimGiftButton;

        [UsedImplicitly]
        [SerializeField] private Button _doubleCoinsButton;

        [UsedImplicitly]
        [SerializeField] private Button _giftBackButton;

        [UsedImplicitly]
        [SerializeField] private CanvasGroup _giftBackButtonCanvasGroup;

        /// <summary>
        /// Supplies the logo animation, the bottom buttons rect and the coin tally group used by
        /// the gift flow, and is passed to every new LiftSelector.
        /// </summary>
        [UsedImplicitly]
        [SerializeField] private LiftSelectorConfiguration _selectorConfig;

        /// <summary>
        /// Shown as the leaderboard button's pressed sprite; the Off sprite is its normal image.
        /// </summary>
        [UsedImplicitly]
        [SerializeField] private Sprite _leaderboardAndroidOnSprite;

        [UsedImplicitly]
        [SerializeField] private Sprite _leaderboardAndroidOffSprite;

        #endregion

        #region Public API

        /// <summary>
        /// Returning IEnumerator makes Unity run Start as a coroutine, so the wait loop below can
        /// span several frames without blocking.
        /// </summary>
        [UsedImplicitly]
        private IEnumerator Start()
        {
            // The start button picks one of three paths: offer the checkpoint popup, show an ad
            // before starting, or start the next objective right away.
            _startGameButton.SafeAddListenerWithTap(() =>
            {
                _gameManager.UpdatePlayButtonPressesStats();

                // FirstOrDefault yields null when no stage matches the stored checkpoint id, which
                // falls through to the other branches.
                Stage checkpoint = ContentManager.Stages.Stages.FirstOrDefault(s => s.Id == _gameManager.UserStats.CheckpointStage);

                // If we have a checkpoint we show an option to go to it
                if (checkpoint != null && checkpoint.Order > 2)
                {
                    _liftSelector.Pause();

                    CheckpointPopup popup = _screenManager.ShowPopup<CheckpointPopup>();
                    // The selector is paused while the popup is open, and this callback resumes
                    // it.
                    popup.Init(checkpoint, () => { _liftSelector.Resume(); });
                }
                // If we have spent many times on the normal level, and are not ad-free, we should show an ad. Otherwise we start level normally
                else if (_gameManager.UserStats.CurrentPlayButtonPresses >= 3 && !_gameManager.UserStats.AdsDisabled && ContentManager.GameConstants.UseAdsEveryXPlay)
                {
                    _soundManager.PlayClip("MainMenuPlay");
                    // The callback ignores the ad result, so the counter is reset and the level
                    // starts whether or not the ad finished.
                    _adsManager.ShowAd(null, (session, result) =>
                    {
                        _gameManager.ResetPlayButtonPressesStats();
                        _screenManager.ShowScreen<HUDPanel>();
                        _gameManager.StartNextObjective();
                    }, false);
                }
                else
                {
                    _soundManager.PlayClip("MainMenuPlay");
                    _screenManager.ShowScreen<HUDPanel>();
                    _gameManager.StartNextObjective();
                }
            });

            // Blocks presses until the readiness wait at the end of Start has passed.
            _startGameButton.enabled = false;

            _settingsButton.SafeAddListenerWithTap(() => NavigateTo<SettingsPanel>());

            _noAdsInfoButton.SafeAddListenerWithTap(() =>
            {
                _liftSelector.Pause();
                
                // Pauses the selector while the popup is open; only the cancel callback resumes it
                // and hides the popup.
                GenericPopup adsPopup = ShowPopup<GenericPopup>();
                adsPopup.Init(ScriptLocalization.Popups.RemoveAdsPopupHead, ScriptLocalization.CoinStore.RemoveAds, ScriptLocalization.Popups.RemoveAdsPopupOpenStoreButton, ScriptLocalization.Popups.NativeRateCancel, () =>
                {
                    _soundManager.PlayClip("CoinStoreOpen");
                    _screenManager.ShowScreen<CoinStorePanel>();
                }, () =>
                {
                    _liftSelector.Resume();
                    adsPopup.Hide(true);
                });
            });
            
            _leaderboardButton.SafeAddListenerWithTap(() =>
            {
                NavigateTo<LeaderboardPanel>();
            });
            
            _leaderboardButton.image.sprite = _leaderboardAndroidOffSprite;

            // Normal image is the Off sprite and the pressed image is the On sprite, giving the
            // button a pressed look.
            SpriteState spriteState = new()
            {
                pressedSprite = _leaderboardAndroidOnSprite
            };
            
            _leaderboardButton.spriteState = spriteState;

            _coinStoreButton.SafeAddListenerWithTap(() =>
            {
                _soundManager.PlayClip("CoinStoreOpen");
                _screenManager.ShowScreenNoAudio<CoinStorePanel>();
            });

            _coinGiftButton.SafeAddListenerWithTap(OpenDailyGiftView);
            _claimGiftButton.SafeAddListenerWithTap(ClaimDailyCoin);

            // The start button's parent image stays invisible until the game is ready, then fades
            // in over 0.3 seconds.
            Image start = _startGameButton.transform.parent.GetComponent<Image>();
            start.SetAlpha(0);

            // Polls once per frame until the game manager is ready.
            while (_gameManager.IsReady is false)
            {
                yield return null;
            }

            start.DOFade(1, 0.3f);
            _startGameButton.enabled = true;
            // The store service is initialized only after the game manager reports ready.
            this.GetStoreService().Initialize();
        }

        /// <summary>
        /// Caches the services that Show, the popups and the gift handlers rely on.
        /// </summary>
        protected override void Initialize()
        {
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();
            _gameManager = this.GetGameManager();
            _coinManager = this.GetCoinManager();
            _pushManager = this.GetPushService();
            _adsManager = this.GetAdsManager();
            _analyticsManager = this.GetAnalyticsManager();
            _notificationsManager = this.GetNotificationManager();
            // Cached so the claim button can be moved up after doubling and back down after
            // cleanup.
            _claimGiftButtonRect = _claimGiftCanvasGroup.GetComponent<RectTransform>();

            // Passes the current stage session to the ad and routes the result to
            // HandleDoubleUpAdResult, which animates the daily coin label.
            _doubleCoinsButton.SafeAddListenerWithTap(() =>
            {
                _adsManager.ShowAd(_gameManager.StageSession,
                    (relatedSession, result) => HandleDoubleUpAdResult(_dailyCoinLabel, relatedSession, result), true);
            });
            _giftBackButton.SafeAddListenersWithTap(CleanUpDailyCoin);
        }

        /// <summary>
        /// Each show hides the claim and back controls, recreates the lift selector and restarts
        /// the periodic gift check.
        /// </summary>
        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);

            _claimGiftCanvasGroup.gameObject.SetActive(false);
            _claimGiftCanvasGroup.alpha = 0;

            _giftBackButtonCanvasGroup.gameObject.SetActive(false);
            _giftBackButtonCanvasGroup.alpha = 0;
            _giftBackButton.interactable = false;
            
            // The no-ads info button appears only while ads are still enabled.
            _noAdsInfoButton.gameObject.SetActive(_gameManager.UserStats.AdsDisabled == false);

            _currentPopup = null;
            // The previously selected lift is restored only when arriving by back navigation;
            // otherwise the selector starts with null.
            _liftSelector = new LiftSelector(_selectorConfig, isBackNav ? _currentSelectedLift : null);
            _floorInfoLabel.text = _gameManager.RecordFloor.ToString();

            // Refreshes the gift button at once and then every 10 seconds until Hide cancels it.
            InvokeRepeating(UpdateGiftButton, 0, 10);

            _giftBackground.SetAlpha(0);

            // The notification permission prompt is attempted 7 seconds after showing;
            // TryShowPermissionPopup re-checks whether it may appear.
            Delay(7f, TryShowPermissionPopup);

            // _delay starts at 0.5 and Hide sets it to 0, so lifts appear after 0.5 seconds on the
            // first show or after a stage-completed screen, and with no delay otherwise.
            if (UIBase.ScreenManager.WasShowingScreen<StageCompletedPanel>())
            {
                _delay = 0.5f;
            }

            Delay(_delay, () => { _liftSelector.InitLifts(); });
        }

        /// <summary>
        /// Skips the prompt when it is not allowed, while the gift view is open, or while loading
        /// or another popup is showing, so it never stacks over them.
        /// </summary>
        void TryShowPermissionPopup()
        {
            if (!_notificationsManager.CanShowPrePermissionPopup || _showingDailyGift ||  _screenManager.IsShowingLoadingPanel || _screenManager.IsShowingAnyPopup())
            {
                return;
            }

            _liftSelector.Pause();

            QueuedNotification req = _notificationsManager.GetPrePermissionRequest();

            GenericPopup popup = _screenManager.ShowPopup<GenericPopup>();
            _currentPopup = popup;
            // Each localization key gets the request's TriggerValue appended, so each trigger can
            // have its own texts.
            popup.Init(LocalizationManager.GetTranslation("Popups/PrePermissionHead" + req.TriggerValue), LocalizationManager.GetTranslation("Popups/PrePermissionText" + req.TriggerValue), LocalizationManager.GetTranslation("Popups/PrePermissionSubmit" + req.TriggerValue), LocalizationManager.GetTranslation("Popups/PrePermissionCancel" + req.TriggerValue),
                () =>
                {
                    // Accepting consumes the request as accepted and confirms with the push
                    // service half a second later.
                    _notificationsManager.ConsumeQueuedNotification(req, true);

                    Delay(0.5f, () => { _pushManager.ConfirmPrePermission(isAccepted: true); });

                    _liftSelector.Resume();
                    _currentPopup = null;
                }, () =>
                {
                    // Declining consumes the request as declined; both choices resume the selector
                    // and clear _currentPopup.
                    _notificationsManager.ConsumeQueuedNotification(req, false);

                    _liftSelector.Resume();
                    _currentPopup = null;
                });
        }

        /// <summary>
        /// A finished ad doubles the pending daily gift; any other result only shows a failure
        /// popup and leaves the double button in place for another try.
        /// </summary>
        void HandleDoubleUpAdResult(TextMeshProUGUI label, IStageSession relatedSession, ShowResult result)
        {
            if (result != ShowResult.Finished)
            {
                GenericPopup popup = _screenManager.ShowPopup<GenericPopup>();
                popup.Init(ScriptLocalization.Popups.AdsFailedHead, ScriptLocalization.Popups.AdsTFailedext, null, ScriptLocalization.Popups.IAPSuccessButton);
                return;
            }

            // Hides the double button's container so the gift cannot be doubled twice.
            _doubleCoinsButton.transform.parent.transform.gameObject.SetActive(false);

            // A zero-duration tween moves the claim button up at once to fill the space left by
            // the double button.
            _claimGiftButtonRect.DOAnchorPosY(-270f, 0f);
            // Read by ClaimDailyCoin when the bonus is granted, then reset there.
            _isDoubled = true;
            
            // Counts the label from the base bonus to twice it, for example from 50 to 100 coins,
            // with the localized coin word appended.
            label.CountLabelToValue(ContentManager.GameConstants.DailyBonusCoins, ContentManager.GameConstants.DailyBonusCoins * 2, 1f, 0.4f, true, false, string.Empty, " " + ScriptLocalization.CoinStore.Coins);

            Delay(0.4f, () =>
            {
                // The counter sound plays 0.4 seconds in and is stopped 0.85 seconds later, when
                // the end sound plays.
                AudioSource sfx = _soundManager.PlayClip("CounterUp");

                Delay(0.85f, () =>
                {
                    if (sfx != null)
                    {
                        sfx.Stop();
                    }

                    _soundManager.PlayClip("CounterUpEnd");
                });

                // Analytics receives the base bonus amount, not the doubled one.
                _analyticsManager.ReportAdWatchToDoubleGift(ContentManager.GameConstants.DailyBonusCoins);
            });
        }

        void OpenDailyGiftView()
        {
            // Does nothing when there is no bonus to claim.
            if (_coinManager.HasBonusToClaim is false)
            {
                return;
            }
            
            _soundManager.PlayClip("DailyGiftOpen");

            _selectorConfig.LogoAnimation.Stop();
            Image logo = _selectorConfig.LogoAnimation.GetComponent<Image>();
            logo.DOFade(0f, 0.5f).SetDelay(0.3f);

            // HasBonusToClaim is true at this point, so these keep the indicator on and the button
            // interactable.
            _newGiftAvailable.SetActive(_coinManager.HasBonusToClaim);
            _coinGiftButton.interactable = _coinManager.HasBonusToClaim;

            // The gift coin is placed in front of the camera using zero-duration tweens to set its
            // local position at once.
            _dailyGiftCoin = Instantiate(_dailyGiftPrefab, _gameManager.GameCamera.transform);
            _dailyGiftCoin.transform.DOLocalMoveZ(5f, 0f);
            _dailyGiftCoin.transform.DOLocalMoveY(-1.6f, 0f);

            // Blocks the permission popup while the gift view is open.
            _showingDailyGift = true;

            _doubleCoinsButton.transform.parent.gameObject.SetActive(true);
            _dailyCoinLabel.gameObject.SetActive(true);
            _dailyCoinLabel.text = $"{ContentManager.GameConstants.DailyBonusCoins.ToString()} {ScriptLocalization.CoinStore.Coins}";
            TextMeshProUGUI subLabel = _dailyCoinLabel.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            subLabel.alpha = 0f;
            subLabel.DOFade(1f, 1f).SetDelay(0.5f);

            _dailyCoinLabel.transform.localScale = Vector3.zero;
            _dailyCoinLabel.transform.DOScale(new Vector3(2.0f, 1.8f, 1.0f), .25f)
                           .OnComplete(() => { _dailyCoinLabel.transform.DOScale(Vector3.one, .25f); });

            _dailyCoinLabel.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -30));
            _dailyCoinLabel.transform.DOLocalRotate(new Vector3(0f, 0f, 15), .25f).OnComplete(() =>
            {
                _dailyCoinLabel.transform.DOLocalRotate(Vector3.zero, .25f).SetEase(Ease.InOutBounce);
            });

            _dailyGiftLabelCanvasGroup.alpha = 1f;

            // Slides the bottom buttons down from 0 to -300 over 0.5 seconds; CleanUpDailyCoin
            // slides them back over 0.25 seconds.
            DOTween.To(interpolator =>
            {
                _selectorConfig.BottomButtonsRect.anchoredPosition = new Vector2(0.0f, Mathf.Lerp(0.0f, -300f, interpolator));
            }, 0.0f, 1f, 0.5f);

            _claimGiftCanvasGroup.gameObject.SetActive(true);

            _giftBackButtonCanvasGroup.gameObject.SetActive(true);

            // The claim and back buttons become interactable only after their fade finishes, 1.5
            // seconds in, so they cannot be pressed mid-animation.
            _claimGiftCanvasGroup.DOFade(1, 0.5f).SetDelay(1f).OnComplete(() =>
            {
                _giftBackButton.interactable = true;
                _claimGiftCanvasGroup.interactable = true;
            });

            _giftBackButtonCanvasGroup.DOFade(1, 0.5f).SetDelay(1f);

            // The lift and its UI are removed while the gift is shown; CleanUpDailyCoin brings
            // them back with InitLifts.
            _liftSelector.RemoveLift();
            _liftSelector.HideSelectorUI();
            
            // Makes the gift background catch input so taps don't reach controls beneath it.
            _giftBackground.raycastTarget = true;
            _giftBackground.DOFade(1, 0.75f).SetDelay(0.3f);
        }

        /// <summary>
        /// Claiming disables the back and claim controls first so the claim cannot be triggered
        /// twice during the animation.
        /// </summary>
        void ClaimDailyCoin()
        {
            _soundManager.PlayClip("DailyGiftClaim");
            _giftBackButton.interactable = false;
            _claimGiftCanvasGroup.interactable = false;
            _selectorConfig.CoinTallyCanvasGroup.interactable = false;
            _selectorConfig.CoinTallyCanvasGroup.DOFade(1, 0.3f);

            Gift gift = ContentManager.Gifts.GetItemById("DailyGift");

            // Temporary parent for the particle trail, destroyed 1.75 seconds later after the
            // trail has finished.
            Transform particleParent = new GameObject("ParticleParent").transform;

            Destroy(particleParent.gameObject, 1.75f);

            Transform toDestroyAfterParticles = _dailyGiftCoin.transform.GetChild(0);

            // Particles fly from the coin's first child to the coin tally's first child over 0.65
            // seconds.
            PickupParticles.SpawnParticleTrail(gift.Trail, toDestroyAfterParticles.position, _selectorConfig.CoinTallyCanvasGroup.transform.GetChild(0), .65f, particleParent);

            // The shine is moved up to the coin's root so it stays visible when its former parent
            // is scaled to zero below.
            Transform shine = toDestroyAfterParticles.GetChild(1);

            if (shine != null)
            {
                shine.SetParent(_dailyGiftCoin.transform);
                shine.SetAsLastSibling();
                shine.gameObject.SetActive(true);
            }

            toDestroyAfterParticles.localScale = Vector3.zero;

            // The particle parent shrinks from 5x to normal scale over the same 0.65 seconds as
            // the trail.
            particleParent.localScale = Vector3.one * 5;
            particleParent.DOScale(Vector3.one, .65f);

            // The bonus is granted when the particles arrive, using the doubled flag, which is
            // then cleared for the next gift.
            Delay(.65f, () =>
            {
                _coinManager.ClaimDailyBonus(_isDoubled);
                _isDoubled = false;
            });

            // Cleanup runs one second after the coins are granted.
            Delay(1.65f, CleanUpDailyCoin);
        }

        /// <summary>
        /// Shared by the back button and the end of ClaimDailyCoin; reverses the gift view and
        /// restores the lift selector.
        /// </summary>
        void CleanUpDailyCoin()
        {
            _giftBackButton.interactable = false;
            
            _dailyGiftCoin.transform.GetChild(0).localScale = Vector3.zero;

            _claimGiftCanvasGroup.DOFade(0, 0.25f).OnComplete(() =>
            {
                // After the fade, the claim button goes back to its lower spot, undoing the move
                // made when doubling.
                _claimGiftButtonRect.DOAnchorPosY(-665f, 0f);

                _claimGiftCanvasGroup.gameObject.SetActive(false);
                _giftBackButton.gameObject.SetActive(false);
            });

            _giftBackButtonCanvasGroup.DOFade(0, 0.25f);

            DOTween.To(interpolator =>
            {
                _selectorConfig.BottomButtonsRect.anchoredPosition = new Vector2(0.0f, Mathf.Lerp(-300, 0f, interpolator));
            }, 0.0f, 1f, 0.25f);

            _dailyGiftLabelCanvasGroup.DOFade(0, 0.25f).OnComplete(() => { _dailyCoinLabel.gameObject.SetActive(false); });

            _giftBackground.DOFade(0, 0.4f);

            _showingDailyGift = false;

            _giftBackground.raycastTarget = false;
            // The coin object is destroyed after one second, giving the fades time to play.
            Destroy(_dailyGiftCoin, 1);

            // Refreshes the gift button now rather than waiting for the next 10-second tick.
            UpdateGiftButton();
            _liftSelector.InitLifts(0f);
        }

        /// <summary>
        /// Closes any tracked popup, stops the gift refresh and keeps the removed lift so a back
        /// navigation can restore it.
        /// </summary>
        public override void Hide(bool wasBack)
        {
            if (_currentPopup != null)
            {
                _currentPopup.Hide(false);
            }
            
            base.Hide(wasBack);

            if (_dailyGiftCoin != null)
            {
                // The coin is only deactivated here; it is destroyed only by CleanUpDailyCoin.
                _dailyGiftCoin.SetActive(false);
            }

            CancelInvoke(UpdateGiftButton);

            // Resets the lift delay so later shows use no delay unless a stage-completed screen
            // sets it again.
            _delay = 0;
            _currentSelectedLift = _liftSelector.RemoveLift();
        }

        public override void Hidden()
        {
            base.Hidden();

            // Closes a popup that was tracked after Hide ran, such as one opened during the hide
            // transition.
            if (_currentPopup != null)
            {
                _currentPopup.Hide(false);
            }
        }

        /// <summary>
        /// Shows either the claimable-gift indicator or the wait progress fill, never both.
        /// </summary>
        void UpdateGiftButton()
        {
            _coinGiftButton.interactable = _coinManager.HasBonusToClaim;
            _newGiftAvailable.SetActive(_coinManager.HasBonusToClaim);
            _coinFill.gameObject.SetActive(!_coinManager.HasBonusToClaim);

            if (!_coinManager.HasBonusToClaim)
            {
                // A null elapsed value shows an empty fill.
                _coinFill.fillAmount = _coinManager.DailyBonusIntervalElapsed ?? 0f;
            }
        }

        #endregion

        #region Private Members

        [UsedImplicitly]
        private void Update()
        {
            // Escape is handled only when the screen manager accepts input and no popup is open.
            if (Input.GetKeyDown(KeyCode.Escape) && _screenManager.CanvasGroup.interactable && !_screenManager.IsShowingAnyPopup())
            {
                // While the gift view's back button is active, Escape acts as that button;
                // otherwise it asks whether to quit.
                if (_giftBackButton.interactable)
                {
                    _giftBackButton.onClick.Invoke();
                }
                else
                {
                    var popup = _screenManager.ShowPopup<GenericPopup>();
                    popup.Init(ScriptLocalization.Popups.QuitGameHead, ScriptLocalization.Popups.QuitValdaroText, ScriptLocalization.Popups.QuitGameOKButton,
                        ScriptLocalization.Popups.QuitGameCancelButton, () => { Application.Quit(); });
                }
            }
        }

        /// <summary>
        /// Seconds before lifts are initialized on Show; see Show and Hide for when it changes.
        /// </summary>
        private float _delay = 0.5f;

        private ValdaroScreenManager _screenManager;
        private ISoundManager _soundManager;
        private IGameManager _gameManager;
        private LiftSelector _liftSelector;
        private ICoinManager _coinManager;
        private IPushService _pushManager;
        private INotificationManager _notificationsManager;
        /// <summary>
        /// Set from RemoveLift in Hide and passed to the next LiftSelector on back navigation.
        /// </summary>
        private ILiftProfile _currentSelectedLift;

        /// <summary>
        /// The permission popup currently open, if any, so Hide and Hidden can close it.
        /// </summary>
        private PopupBase _currentPopup;
        private GameObject _dailyGiftCoin;

        /// <summary>
        /// True from OpenDailyGiftView until CleanUpDailyCoin.
        /// </summary>
        private bool _showingDailyGift = false;

        private RectTransform _claimGiftButtonRect;
        private IAdsManager _adsManager;
        private AnalyticsManager _analyticsManager;
        /// <summary>
        /// Set by a finished double-coins ad and consumed when the bonus is claimed.
        /// </summary>
        private bool _isDoubled;

        #endregion
    }
}
