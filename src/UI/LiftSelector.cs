/*
 * Runs a menu carousel for choosing, buying and upgrading lifts. The constructor caches the
 * configured UI, wires the upgrade and buy buttons, and snaps every animated group off-screen.
 * InitLifts then builds one holder per available lift, hands them to LiftScroller with LiftChanged
 * and LiftConfirmed as callbacks, and slides everything in. Each selection change or purchase
 * funnels into UpdateCurrentLiftUI, which redraws labels, the play or buy button and the stat
 * bars. RemoveLift and HideSelectorUI reverse the entrance. InitLifts must run before the button
 * handlers or UpdateCurrentLiftUI, because they all read _currentSelected.
 */
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.User;
using Valdaro.Visuals;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace Valdaro.UI
{
    public class LiftSelector
    {
        private readonly ValdaroScreenManager _screenManager;
        private readonly IGameManager _gameManager;
        private ISoundManager _soundManager;
        private readonly TextMeshProUGUI _liftNameLabel;
        private readonly TextMeshProUGUI _liftDescLabel;
        /// <summary>
        /// Taken once from the game manager at construction; it decides how many menu entries are
        /// built and how large the slot pool is.
        /// </summary>
        private readonly List<UserLift> _userLifts;
        /// <summary>
        /// Rebuilt by every InitLifts, in the same order as _userLifts, so index i also gives the
        /// holder's horizontal slot.
        /// </summary>
        private List<SelectableMenuLift> _menuLifts;
        /// <summary>
        /// Set by InitLifts and by LiftChanged; the cost properties, buy handler, purchase callback
        /// and UI refresh all read it.
        /// </summary>
        private SelectableMenuLift _currentSelected;

        private Button _upgradeSpeedButton;
        private Button _upgradeCapacityButton;
        private TextMeshProUGUI _upgradeSpeedCostLabel;
        private TextMeshProUGUI _upgradeCapacityCostLabel;

        /// <summary>
        /// Filled by PrewarmSlotPool up to the largest MaxCapacity among the lifts, so the stat bar
        /// of any lift fits.
        /// </summary>
        private List<UIAttributeSlot> _speedAttributes;
        private List<UIAttributeSlot> _capacityAttributes;
        private LiftScroller _liftScroller;

        private float _spacing;
        private float _yPosition;
        private GameObject _liftParent;
        private GameObject _buyLiftGO;
        private Button _buyLiftButton;
        private TextMeshProUGUI _liftPriceLabel;
        private GameObject _noInternetGO;
        private GameObject _playButton;
        /// <summary>
        /// Becomes true only when the entrance's play-button tween finishes and goes false again in
        /// RemoveLift; UpdateCurrentLiftUI kills running button tweens only while it is true.
        /// </summary>
        private bool _initComplete;
        private IStoreService _storeService;
        private IObjectPoolHandler _poolHandler;
        /// <summary>
        /// Set when scrolling makes an owned lift current, so that LiftConfirmed writes the profile
        /// only when something changed.
        /// </summary>
        private bool _hasPendingChanges;

        /// <summary>
        /// Only read by RefreshUpgradButtons after it has checked that the selected lift is owned
        /// and can still be upgraded.
        /// </summary>
        private int SpeedUpgradeCost
        {
            get
            {
                return ContentManager.Lifts.Constants.GetSpeedUpgradeCost(_currentSelected.Lift);
            }
        }

        private int CapacityUpgradeCost
        {
            get
            {
                return ContentManager.Lifts.Constants.GetCapacityUpgradeCost(_currentSelected.Lift);
            }
        }

        private LiftSelectorConfiguration _configuration;

        /// <summary>
        /// Profile given at construction; InitLifts prefers it over the game manager's current lift
        /// when no profile is passed in.
        /// </summary>
        private ILiftProfile _currentSelectedProfile;

        /// <summary>
        /// Lifts whose TotalCapacity is below this show neither play nor buy; with the default 0,
        /// any non-negative capacity passes.
        /// </summary>
        private int _minCapacity;
        /// <summary>
        /// Union of both slot lists; it stays null until the first PrewarmSlotPool, and InitLifts
        /// uses that null as its "not prewarmed yet" test.
        /// </summary>
        private UIAttributeSlot[] _allAttributes;
        /// <summary>
        /// Makes RemoveLift hand the slots back to the pool only once per LiftSelector.
        /// </summary>
        private bool _hasPooledAttributeSlots;
        private CanvasGroup _liftInfoLabelsCanvasGroup;

        public LiftSelector(LiftSelectorConfiguration configuration, ILiftProfile currentProfile, int minCapacity = 0)
        {
            _storeService = this.GetStoreService();
            _poolHandler = this.GetPoolHandler();
            _screenManager = this.GetScreenManager();
            _gameManager = this.GetGameManager();
            _soundManager = this.GetSoundManager();
            _liftNameLabel = configuration.NameLabel;
            _liftDescLabel = configuration.DescLabel;
            _liftInfoLabelsCanvasGroup = configuration.LiftInfoLabelsCanvasGroup;
            _userLifts = _gameManager.AvailableLifts;
            _speedAttributes = new List<UIAttributeSlot>();
            _capacityAttributes = new List<UIAttributeSlot>();

            _spacing = configuration.Spacing;
            _upgradeCapacityButton = configuration.UpgradeCapacityButton;
            _upgradeSpeedButton = configuration.UpgradeSpeedButton;
            _yPosition = configuration.YPosition;
            _buyLiftGO = configuration.BuyButton;
            _playButton = configuration.PlayButton;
            _upgradeCapacityCostLabel = _upgradeCapacityButton.GetComponentInChildren<TextMeshProUGUI>();
            _upgradeSpeedCostLabel = _upgradeSpeedButton.GetComponentInChildren<TextMeshProUGUI>();
            _buyLiftButton = configuration.BuyButton.GetComponentInChildren<Button>(true);
            _liftPriceLabel = configuration.LiftPriceLabel;
            _noInternetGO = configuration.NoInternetGO;

            _configuration = configuration;
            _currentSelectedProfile = currentProfile;
            _minCapacity = minCapacity;

            _hasPooledAttributeSlots = false;

            // A successful capacity upgrade flashes the next empty capacity slot and refreshes the
            // UI; any failed attempt opens the coin store instead.
            configuration.UpgradeCapacityButton.SafeAddListener(() =>
            {
                if (_gameManager.TryUpgradeLiftCapacity())
                {
                    UpdateLiftStats();
                    _soundManager.PlayClip("UpgradeCapacity");
                }
                else
                {
                    _soundManager.PlayClip("CoinStoreOpen");
                    _screenManager.ShowScreenNoAudio<CoinStorePanel>();
                }
            });
            // Same flow as the capacity handler, but fills a slot in the speed bar.
            configuration.UpgradeSpeedButton.SafeAddListener(() =>
            {
                if (_gameManager.TryUpgradeLiftSpeed())
                {
                    UpdateLiftStats(true);
                    _soundManager.PlayClip("UpgradeSpeed");
                }
                else
                {
                    _soundManager.PlayClip("CoinStoreOpen");
                    _screenManager.ShowScreenNoAudio<CoinStorePanel>();
                }
            });
            // Taps are ignored while the no-internet marker is visible; otherwise the loader shows
            // and the result arrives in LiftPurchaseAttemptDone.
            _buyLiftButton.SafeAddListenerWithTap(() =>
            {
                if (_noInternetGO.activeSelf)
                    return;
                _screenManager.ShowValdaroLoader(true);
                _gameManager.BuyLiftForMoney(_currentSelected.Profile, LiftPurchaseAttemptDone);
            });
            _liftScroller = FoxBase.GetObject<LiftScroller>();
            _configuration.Init();
            // Zero-duration tweens place these at once: capacity group 800 to the right, speed
            // group 800 to the left, play and buy 1000 down, top background 1200 up; InitLifts
            // tweens them back in.
            _configuration.CapacityGroupRect.DOAnchorPosX(800, 0);
            _configuration.SpeedGroupRect.DOAnchorPosX(-800, 0);
            _configuration.PlayButtonRect.DOAnchorPosY(-1000, 0);
            _configuration.BuyButtonRect.DOAnchorPosY(-1000, 0);
            _liftInfoLabelsCanvasGroup.alpha = 0.0f;
            if (_configuration.TopBGRect != null)
            {
                _configuration.TopBGRect.DOAnchorPosY(1200, 0);
            }
            if (_configuration.CoinTallyCanvasGroup != null)
            {
                _configuration.CoinTallyCanvasGroup.alpha = 0;
            }
            if (_configuration.BottomButtonsRect != null)
            {
                // Bottom buttons start at zero scale so InitLifts can pop them in one by one.
                for (var i = 0; i < _configuration.BottomButtonsRect.childCount; ++i)
                {
                    _configuration.BottomButtonsRect.GetChild(i).localScale = Vector3.zero;
                }
            }
            if (_configuration.LogoAnimation != null)
            {
                _configuration.LogoAnimation.transform.localScale = Vector3.zero;
            }
            // Springy pop: the scale overshoots to 1.222 at 18% of the time, dips to 0.8, wobbles
            // ever smaller and settles at 1.
            _bottomButtonsAnimationCurve = new AnimationCurve(new Keyframe(0, 0),
                new Keyframe(0.183f, 1.222f),
                new Keyframe(0.333f, 0.8f),
                new Keyframe(0.517f, 1.034f),
                new Keyframe(0.65f, 0.979f),
                new Keyframe(0.8f, 1.01f),
                new Keyframe(1, 1));
        }

        /// <summary>
        /// Fetches enough slots for the largest lift. With MaxCapacity values 4 and 6, six capacity
        /// slots are taken. The lists start empty, so every fetched slot is appended. _userLifts
        /// needs at least one lift, since Max throws on an empty sequence.
        /// </summary>
        private void PrewarmSlotPool()
        {
            int maxCapacity = _userLifts.Max(l => l.Profile.MaxCapacity);
            int maxSpeed = _userLifts.Max(l => l.Profile.MaxSpeed);
            for (int k = 0; k < maxCapacity; k++)
            {
                UIAttributeSlot capacitySlot = _poolHandler.GetInstance<UIAttributeSlot>(_configuration.CapacitySlot);
                capacitySlot.transform.SetParent(_configuration.CapacitySlotParent, false);
                capacitySlot.name = "CapacitySlot";
                if (_capacityAttributes.Count <= k)
                    _capacityAttributes.Add(capacitySlot);
            }
            for (int j = 0; j < maxSpeed; j++)
            {
                UIAttributeSlot speedSlot = _poolHandler.GetInstance<UIAttributeSlot>(_configuration.SpeedSlot);
                speedSlot.transform.SetParent(_configuration.SpeedSlotParent, false);
                speedSlot.name = "SpeedSlot";
                if (_speedAttributes.Count <= j)
                    _speedAttributes.Add(speedSlot);
            }
            // The combined array lets UpdateCurrentLiftUI reset all slots in one loop and lets
            // RemoveLift return them all to the pool.
            _allAttributes = _capacityAttributes.Union(_speedAttributes).ToArray();
        }

        /// <summary>
        /// Called by the game manager when a purchase ends; the buy button is re-enabled whatever
        /// the outcome, and only success triggers the reveal.
        /// </summary>
        private void LiftPurchaseAttemptDone(ILiftProfile lift, bool succeeded)
        {
            _buyLiftButton.interactable = true;

            if (succeeded)
            {
                if (_configuration.NewLiftRevealFX != null)
                {
                    // The effect is parented to the bought lift's visual at local offset (0, 1,
                    // 1), so it follows the lift.
                    var newLiftFX = Object.Instantiate(_configuration.NewLiftRevealFX, _currentSelected.Visual.GameObject.transform);
                    newLiftFX.AddComponent<ParticleSystemDestroyer>();
                    newLiftFX.transform.localPosition = new Vector3(0, 1, 1);
                }
                _currentSelected.Visual.GameObject.transform.DOPunchScale(Vector3.one, 0.75f, 1, 0f);
                _soundManager.PlayClip("GiftCollect");
                UpdateCurrentLiftUI();
                // The bought lift is owned now, so the refresh shows its play button; then it
                // becomes the current lift.
                _gameManager.SetCurrentLift(_currentSelected.Profile, true);
            }
        }

        /// <summary>
        /// Scroller callback for each newly centred lift. Only owned lifts become current, so
        /// browsing unowned ones leaves the last owned lift active. Saving waits for LiftConfirmed.
        /// </summary>
        private void LiftChanged(SelectableMenuLift lift)
        {
            _currentSelected = lift;
            if (_currentSelected.Lift.IsOwned)
            {
                _gameManager.SetCurrentLift(lift.Profile, false);
                _hasPendingChanges = true;
            }

            UpdateCurrentLiftUI();
        }

        /// <summary>
        /// Saves at most once per batch of selection changes, then clears the flag.
        /// </summary>
        private void LiftConfirmed(SelectableMenuLift confirmedLift)
        {
            if (_hasPendingChanges)
                _gameManager.SaveProfile();
            _hasPendingChanges = false;
        }

        /// <summary>
        /// Flashes the first unfilled slot in the chosen bar green and marks it filled. With slots
        /// [filled, filled, empty, empty], only the third is changed. A full UI refresh follows.
        /// </summary>
        private void UpdateLiftStats(bool isSpeed = false)
        {
            var attributesArr = isSpeed ? _speedAttributes : _capacityAttributes;
            foreach (var attribute in attributesArr)
            {
                if (attribute.Filled) continue;

                attribute.FillImage.DOColor(Color.green, 0f);
                attribute.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 1f), 0.3f, 1, 0);
                attribute.FillImage.DOFade(1, 0.5f);
                attribute.Filled = true;
                break;
            }
            UpdateCurrentLiftUI();
        }

        /// <summary>
        /// Both upgrades need an owned lift; when one is blocked its button is disabled and its
        /// cost shows "-", so the cost is only computed when it applies.
        /// </summary>
        private void RefreshUpgradButtons()
        {
            bool canUpgradeSpeed = _currentSelected.Lift.IsOwned && _currentSelected.Lift.CanUpgradeSpeed;
            bool canUpgradeCapacity = _currentSelected.Lift.IsOwned && _currentSelected.Lift.CanUpgradeCapacity;
            _upgradeCapacityButton.interactable = canUpgradeCapacity;
            _upgradeSpeedButton.interactable = canUpgradeSpeed;
            _upgradeCapacityCostLabel.text = canUpgradeCapacity ? CapacityUpgradeCost.ToString() : "-";
            _upgradeSpeedCostLabel.text = canUpgradeSpeed ? SpeedUpgradeCost.ToString() : "-";
        }

        /// <summary>
        /// Places the lift row, builds the holders, picks the selection, then raises the row after
        /// showDelay and animates the rest of the UI in. Input is re-enabled only when the play
        /// button lands.
        /// </summary>
        public void InitLifts(float showDelay = 0.35f, bool noSFX = false, ILiftProfile liftProfile = null)
        {
            if (_allAttributes == null)
                PrewarmSlotPool();
            // Keeps the old z, so only x and y come from the screen-space placement at (0.5,
            // _yPosition).
            float lastZ = _screenManager.PlacementDummy.transform.localPosition.z;
            _screenManager.PlacementDummy.PlaceInScreenSpace(new Vector2(0.5f, _yPosition), _screenManager.Canvas.worldCamera);
            _screenManager.PlacementDummy.localPosition = new Vector3(_screenManager.PlacementDummy.localPosition.x, _screenManager.PlacementDummy.localPosition.y, lastZ);

            // Only the list is replaced here; the old holder objects are destroyed in RemoveLift's
            // completion callback.
            if (_menuLifts != null)
                _menuLifts.Clear();
            _menuLifts = new List<SelectableMenuLift>();
            int i = 0;
            _liftParent = _liftScroller.gameObject;
            _liftParent.name = "Lifts";
            Vector3 toPosition = new Vector3(_liftParent.transform.position.x, _screenManager.PlacementDummy.position.y, _liftParent.transform.position.z);
            _liftParent.transform.position = toPosition;
            foreach (UserLift userLift in _userLifts)
            {
                LiftProfile profile = userLift.Profile;
                GameObject liftHolderGO = new GameObject("liftHolder" + i);
                var pooledLiftGO = _poolHandler.GetInstance<LiftVisual>(profile.Visual, liftHolderGO.transform);
                pooledLiftGO.SetupForMenu();
                // The pivot offset is applied only to visuals that have not been resumed before,
                // moving them up by PivotCenterDiff in local space.
                if (!pooledLiftGO.HasBeenResumed)
                {
                    var go = pooledLiftGO.gameObject;
                    go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y, go.transform.localPosition.z);
                    go.transform.Translate(0, pooledLiftGO.PivotCenterDiff, 0, Space.Self);
                }
                // A new GameObject starts at the origin, so holders land at x = i * _spacing with
                // y and z at 0 under the parent; with spacing 3 that gives x values 0, 3, 6.
                liftHolderGO.transform.localScale = new Vector3(0.45f, 0.45f, 0.45f);
                liftHolderGO.transform.localPosition = new Vector3(liftHolderGO.transform.localPosition.x + (i * _spacing), liftHolderGO.transform.localPosition.y, liftHolderGO.transform.localPosition.z + liftHolderGO.transform.localPosition.z);
                liftHolderGO.transform.SetParent(_liftParent.transform, false);
                SelectableMenuLift liftElement = new SelectableMenuLift(userLift, liftHolderGO, pooledLiftGO);
                _menuLifts.Add(liftElement);
                ++i;
            }
            // Priority is the explicit argument, then the constructor's profile, then the game
            // manager's current lift.
            var selectedProfile = liftProfile != null ? liftProfile
                : _currentSelectedProfile != null ? _currentSelectedProfile
                : _gameManager.CurrentLiftProfile;
            // First throws if no built entry matches, so the chosen profile must belong to one of
            // _userLifts.
            _currentSelected = _menuLifts.First(l => l.Profile == selectedProfile);
            // The row is dropped to y -5 so the tween below rises from there to the placement
            // height.
            _liftParent.transform.position = new Vector3(toPosition.x, -5, toPosition.z);
            _liftScroller.Setup(_menuLifts, _currentSelected, LiftChanged, LiftConfirmed);

            if (noSFX == false)
            {
                _soundManager.PlayClip("LiftTransitionLiftsIn");
            }

            _liftParent.transform.DOMoveY(toPosition.y, 0.6f).SetDelay(showDelay).SetEase(Ease.OutBack).OnComplete(() =>
            {
                _liftScroller.Resume();
                _configuration.CapacityGroupRect.DOAnchorPosX(_configuration.InitialCapacityGroupPosX.Value, 0.35f).SetEase(Ease.OutBack);
                _configuration.SpeedGroupRect.DOAnchorPosX(_configuration.InitialSpeedGroupPosX.Value, 0.35f).SetEase(Ease.OutBack);
                // Play button arrives at y -175 after 0.65 s; only then is the selector marked
                // ready and the canvas made interactive.
                _configuration.PlayButtonRect.DOAnchorPosY(-175, 0.65f).SetEase(Ease.InOutBack).OnComplete(() =>
                {
                    _initComplete = true;
                    _screenManager.CanvasGroup.interactable = true;
                });
                if (noSFX == false)
                {
                    _soundManager.PlayClip("LiftTransitionLiftAttributesIn");
                    _soundManager.PlayClip("LiftTransitionPlayIn");
                }
                _configuration.BuyButtonRect.DOAnchorPosY(-175, 0.65f).SetEase(Ease.InOutBack);
                _liftInfoLabelsCanvasGroup.DOFade(1, 0.3f);
                if (_configuration.TopBGRect != null)
                {
                    _configuration.TopBGRect.DOAnchorPosY(212, 0.65f).SetEase(Ease.OutBack);
                }
                if (_configuration.CoinTallyCanvasGroup != null)
                {
                    _configuration.CoinTallyCanvasGroup.interactable = true;
                    _configuration.CoinTallyCanvasGroup.DOFade(1, 0.65f);
                }

                if (_configuration.LogoAnimation != null)
                {
                    _configuration.LogoAnimation.Play();
                }
                if (_configuration.BottomButtonsRect != null)
                {
                    _soundManager.PlayMusic("MainMenuTheme", 0.728f);
                    _soundManager.PlayClip("MainMenuIconsAppear");
                    // Each bottom button is delayed 0.1 s more than the one before (0, 0.1, 0.2,
                    // ...) and scales to 1 along the bounce curve.
                    for (int buttonIndex = 0; buttonIndex < _configuration.BottomButtonsRect.childCount; ++buttonIndex)
                    {
                        _configuration.BottomButtonsRect.GetChild(buttonIndex).DOKill();
                        _configuration.BottomButtonsRect.GetChild(buttonIndex).DOScale(1.0f, 1.0f).SetDelay(0.1f*buttonIndex).SetEase(_bottomButtonsAnimationCurve);
                    }
                }
            });
        }

        /// <summary>
        /// Redraws everything for _currentSelected: haptics and sound, upgrade buttons, name and
        /// description, then play or buy, then both stat bars.
        /// </summary>
        private void UpdateCurrentLiftUI()
        {
            _gameManager.TriggerHapticFeedback();
            _soundManager.PlayClip("LiftSelectorSwipe");
            var liftProfile = _currentSelected.Profile;
            var lift = _currentSelected.Lift;
            RefreshUpgradButtons();
            // Keys are built from the profile Id; Id 3 gives "Lifts/Lift3Name" and
            // "Lifts/Lift3Description".
            _liftNameLabel.SetText(LocalizationManager.GetTranslation(string.Format("Lifts/Lift{0}Name", _currentSelected.Profile.Id)));
            _liftDescLabel.SetText(LocalizationManager.GetTranslation(string.Format("Lifts/Lift{0}Description", _currentSelected.Profile.Id)));
            _noInternetGO.SetActive(false);

            var sequence = DOTween.Sequence();
            if (_configuration.UnavailableInfoLabel != null)
            {
                _configuration.UnavailableInfoLabel.DOKill();
                _configuration.UnavailableInfoLabel.SetAlpha(0f);
            }

            // Owned lifts that meet _minCapacity get the play button; every other lift goes to the
            // buy or unavailable branch.
            if (_currentSelected.Lift.IsOwned && _currentSelected.Lift.TotalCapacity >= _minCapacity)
            {
                _buyLiftGO.gameObject.SetActive(false);
                if (_initComplete)
                    _playButton.transform.DOKill();
                _playButton.transform.localScale = Vector3.one;
                sequence.Kill();
                _playButton.SetActive(true);
                sequence.Append(_playButton.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 1f), 0.3f, 5));
            } else
            {
                // The price comes from the store by ReadableId; with no network or an empty price
                // the label is cleared and the no-internet marker shows, which makes the buy
                // handler ignore taps.
                _liftPriceLabel.text = _storeService.GetLocalizedPrice(liftProfile.ReadableId);
                if (Application.internetReachability == NetworkReachability.NotReachable || string.IsNullOrEmpty(_storeService.GetLocalizedPrice(liftProfile.ReadableId)))
                {
                    _liftPriceLabel.text = string.Empty;
                    _noInternetGO.SetActive(true);
                }
                _playButton.SetActive(false);
                if (_initComplete)
                    _buyLiftGO.transform.DOKill();
                // When a lift is below _minCapacity the unavailable label fades in and the buy
                // button is not activated here.
                if (_currentSelected.Lift.TotalCapacity < _minCapacity)
                {
                    _configuration.UnavailableInfoLabel.DOFade(1, 0.2f);
                }
                else
                {
                    _buyLiftGO.transform.localScale = Vector3.one;
                    sequence.Kill();
                    _buyLiftGO.gameObject.SetActive(true);
                    sequence.Append(_buyLiftGO.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 1f), 0.3f, 5));
                }
            }

            // Skips the bars when no slots have been prewarmed.
            if (_capacityAttributes.Count < 1)
                return;
            
            foreach (var attr in _allAttributes)
                attr.Reset();
            
            // Slots below the base Capacity count as standard and the rest up to MaxCapacity as
            // upgrades; slots below TotalCapacity are filled. With Capacity 2, MaxCapacity 5 and
            // TotalCapacity 3, slots 0–1 are filled standard, slot 2 is a filled upgrade and slots
            // 3–4 are empty upgrades. Each slot starts 0.04 s after the one before, so the fifth
            // starts at 0.16 s.
            float lagRise = 0;
            for (int i = 0; i < _currentSelected.Profile.MaxCapacity; i++)
            {
                var upgraded = i >= _currentSelected.Profile.Capacity;
                var filled = i < _currentSelected.Lift.TotalCapacity;
                _capacityAttributes[i].Show(filled, upgraded, lagRise);
                lagRise += 0.04f;
            }
            float speedLagRise = 0;
            // Same rule for speed, using Speed, MaxSpeed and TotalSpeed.
            for (int i = 0; i < _currentSelected.Profile.MaxSpeed; i++)
            {
               var speedUpgraded = i >= _currentSelected.Profile.Speed;
               var speedFilled = i < _currentSelected.Lift.TotalSpeed;
                _speedAttributes[i].Show(speedFilled, speedUpgraded, speedLagRise);
                speedLagRise += 0.04f;
            }
        }

        /// <summary>
        /// Disables the scroller and sinks the row to y -5 over HideAnimationDuration; at the end
        /// the visuals go back to the pool and the holders are destroyed. It returns the selected
        /// profile, or returns at once if no row was built.
        /// </summary>
        public ILiftProfile RemoveLift()
        {
            _initComplete = false;
            _soundManager.PlayClip("LiftTransitionLiftsIn");
            _liftScroller.Disable();
            if (_liftParent == null)
            {
                return _currentSelected.Profile;
            }

            _liftParent.transform.DOMoveY(-5, HideAnimationDuration).SetEase(Ease.InBack).OnComplete(() =>
            {
                _screenManager.CanvasGroup.interactable = true;
                foreach (var selectable in _menuLifts)
                    _poolHandler.AddInstanceToPool(selectable.Visual as LiftVisual);
                foreach (var selectable in _menuLifts)
                    Object.Destroy(selectable.Transform.gameObject);
            });

            // The chosen lift grows to 1.5× over 0.3 s while the row sinks.
            _currentSelected.RootGO.transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.3f);

            if (_hasPooledAttributeSlots == false)
            {
                _hasPooledAttributeSlots = true;
                foreach (var slot in _allAttributes)
                    _poolHandler.AddInstanceToPool(slot);
            }

            return _currentSelected.Profile;
        }

        public void Pause()
        {
            _liftScroller.Pause();
        }

        public void Resume()
        {
            _liftScroller.Resume();
        }

        private readonly AnimationCurve _bottomButtonsAnimationCurve;
        /// <summary>
        /// Length of the sink tween in RemoveLift.
        /// </summary>
        public const float HideAnimationDuration = 0.65f;

        /// <summary>
        /// Mirrors the entrance using the same off-screen offsets as the constructor; bottom
        /// buttons snap to zero at once and labels fade. The lift row itself is only moved by
        /// RemoveLift.
        /// </summary>
        public void HideSelectorUI()
        {
            _configuration.CapacityGroupRect.DOAnchorPosX(800, 0.35f).SetEase(Ease.OutBack);
            _configuration.SpeedGroupRect.DOAnchorPosX(-800, 0.35f).SetEase(Ease.OutBack);
            _configuration.PlayButtonRect.DOAnchorPosY(-1000, 0.45f).SetEase(Ease.InOutBack);
            _configuration.BuyButtonRect.DOAnchorPosY(-1000, 0.45f).SetEase(Ease.InOutBack);

            if (_configuration.TopBGRect != null)
            {
                _configuration.TopBGRect.DOAnchorPosY(1200, 0.45f).SetEase(Ease.OutBack);
            }
            if (_configuration.BottomButtonsRect)
            {
                for (var i = 0; i < _configuration.BottomButtonsRect.childCount; ++i)
                {
                    _configuration.BottomButtonsRect.GetChild(i).DOKill();
                    _configuration.BottomButtonsRect.GetChild(i).DOScale(0, 0);
                }
            }
            if (_configuration.UnavailableInfoLabel != null)
            {
                _configuration.UnavailableInfoLabel.DOFade(0, 0.35f);
            }
            _liftInfoLabelsCanvasGroup.DOFade(0, 0.3f);

            if (_configuration.CoinTallyCanvasGroup != null)
            {
                _configuration.CoinTallyCanvasGroup.DOFade(0, 0.3f);
            }
        }
    }

    /// <summary>
    /// Pairs a UserLift with its holder object and pooled visual so LiftScroller and LiftSelector
    /// can share one entry per lift.
    /// </summary>
    public class SelectableMenuLift : IScrollableItem
    {
        private LiftProfile _profile;
        private GameObject _rootGO;
        private ILiftVisual _visual;
        private UserLift _lift;

        public SelectableMenuLift(UserLift lift, GameObject go, ILiftVisual visual)
        {
            _lift = lift;
            _rootGO = go;
            _visual = visual;
            // Captured when built; InitLifts has already scaled the holder to 0.45, so this holds
            // (0.45, 0.45, 0.45).
            DefaultScale = _rootGO.transform.localScale;
        }
        public LiftProfile Profile
        {
            get
            {
                return _lift.Profile;
            }
        }
        /// <summary>
        /// Returns the same UserLift, seen through its ILiftUpgrade interface.
        /// </summary>
        public ILiftUpgrade Upgrades
        {
            get
            {
                return _lift;
            }
        }
        public GameObject RootGO
        {
            get
            {
                return _rootGO;
            }
        }

        public ILiftVisual Visual
        {
            get
            {
                return _visual;
            }
        }

        public UserLift Lift
        {
            get
            {
                return _lift;
            }
        }

        /// <summary>
        /// The holder's transform; RemoveLift destroys its GameObject after the sink tween.
        /// </summary>
        public Transform Transform
        {
            get
            {
                return RootGO.transform;
            }
        }

        public Vector3 DefaultScale { get; private set; }

        public void UpdateVisual()
        {
        }
    }
}
