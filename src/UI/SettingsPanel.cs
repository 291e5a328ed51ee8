/*
 * Builds the settings and debug screen. Initialize fetches the game, store and screen managers,
 * sets up the embedded SettingsSection, and fills two panels with one toggle per stage and one per
 * possible passenger. Start wires the buttons to those managers: popups, lift locking, coin and
 * debug switches, and opening or closing the levels and passengers panels. Show resyncs the
 * section's toggles, the version label, the lock panels and the layout spacing before it calls the
 * base Show. The button handlers read the manager fields only when tapped, so Initialize must have
 * set those fields before any tap arrives.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class SettingsPanel : ScreenBaseOverride
    {
        /// <summary>
        /// Embedded serializable section that holds the hand, music, sfx and vibration toggles; its
        /// Setup must run before its Update or Connect methods are used.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private SettingsSection _settingsSection = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _resetUserButton = null;
        /// <summary>
        /// _unlockPanel and _lockPanel are always set to opposite visibility by ToggleLockButtons,
        /// depending on whether every available lift is owned.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private GameObject _unlockPanel = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _unlockLiftsButton = null;
        [UsedImplicitly]
        [SerializeField]
        private GameObject _lockPanel = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _lockLiftsButton = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _languageSelectionButton = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _creditsButton = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _sendLogsButton = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _addCoinsButton = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _resetIapButton = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _disableLevelsButton = null;
        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _diableLevelsButtonLabel = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _enablePassengersButton = null;
        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _enablePassengersButtonLabel = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _enableObjectiveCompleteButton = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _enableTransparentUIButton = null;
        /// <summary>
        /// Prefab instantiated once per stage and once per passenger; it needs a TextMeshProUGUI
        /// and a Toggle among its children, and the first of each that is found is used.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private GameObject _uiLevelTogglePrefab = null;
        [UsedImplicitly]
        [SerializeField]
        private GameObject _settingsPassengerPanel = null;
        [UsedImplicitly]
        [SerializeField]
        private GameObject _settingsLevelsPanel = null;
        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _versionInfoLabel = null;
        /// <summary>
        /// Each group's spacing is recomputed from the screen width on every Show.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private List<HorizontalLayoutGroup> _layoutGroups = null;
        [UsedImplicitly]
        [SerializeField]
        private Button _debugSettingsButton = null;
        /// <summary>
        /// Container that _debugSettingsButton shows and hides in turn.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private GameObject _debugSettings = null;

        //////

        private IGameManager _gameManager;
        private IStoreService _storeService;
        private ValdaroScreenManager _screenManager;

        /// <summary>
        /// Registers the tap handlers; the lambdas capture this panel and read _gameManager,
        /// _storeService and _screenManager only when they are invoked.
        /// </summary>
        [UsedImplicitly]
        private void Start()
        {
            _sendLogsButton.SafeAddListenerWithTap(SendAllLogs);

            // The reset button is optional; when it is unassigned, no reset handler is registered.
            if (_resetUserButton != null)
            {
                _resetUserButton.SafeAddListenerWithTap(() =>
                {
                    GenericPopup popup = _screenManager.ShowPopup<GenericPopup>();

                    // The lambda passed last performs the reset: stats are cleared first, and the
                    // confirmation popup follows through Delay(0.75f), with null given for its
                    // third argument and for its callback.
                    popup.Init(ScriptLocalization.Popups.ResetUserConfirmHead,
                        ScriptLocalization.Popups.ResetUserConfirmText,
                        ScriptLocalization.Popups.ResetUserConfirmOK, ScriptLocalization.Popups.ResetUserConfirmCancel,
                        () =>
                        {
                            Debug.Log("Reset");
                            _gameManager.ResetUserStats();

                            Delay(0.75f, () =>
                            {
                                GenericPopup resetDonePopup = _screenManager.ShowPopup<GenericPopup>();

                                resetDonePopup.Init(ScriptLocalization.Popups.ResetUserHead,
                                    ScriptLocalization.Popups.ResetUserText,
                                    null,
                                    ScriptLocalization.Popups.ResetUserButton, null);
                            });
                        }
                    );
                });
            }

            // After all lifts are unlocked or locked, ToggleLockButtons recomputes which of the
            // two panels is visible from the new ownership state.
            _unlockLiftsButton
                .SafeAddListenerWithTap(() =>
                {
                    _gameManager.UnlockAllLifts();
                    ToggleLockButtons();
                });
            
            _debugSettingsButton
                .SafeAddListenerWithTap(() =>
                {
                    _debugSettings.SetActive(!_debugSettings.activeSelf);
                });

            _lockLiftsButton
                .SafeAddListenerWithTap(() =>
                {
                    _gameManager.LockAllLifts();
                    ToggleLockButtons();
                });

            // Debug grant of a fixed 5000 coins per tap.
            _addCoinsButton.SafeAddListenerWithTap(() => { _gameManager.AddDebugCoins(5000); });

            _languageSelectionButton
                .SafeAddListenerWithTap(() => _screenManager.ShowPopup<LanguageSelectionPopup>());

            _creditsButton.SafeAddListenerWithTap(() => _screenManager.ShowPopup<CreditsPopup>());

            _resetIapButton
                .SafeAddListenerWithTap(() =>
                {
                    // The restore result arrives in a callback as a bool; a popup is shown in
                    // either case, with the success texts or the failure texts.
                    _storeService.InitiateProductRestore(succeeded =>
                    {
                        GenericPopup popup = _screenManager.ShowPopup<GenericPopup>();

                        if (succeeded)
                        {
                            popup.Init(
                                ScriptLocalization.Popups.IAPSuccessHead,
                                ScriptLocalization.Popups.IAPSuccessText,
                                ScriptLocalization.Popups.IAPSuccessButton,
                                null);
                        }
                        else
                        {
                            popup.Init(
                                ScriptLocalization.Popups.IAPFailedHead,
                                ScriptLocalization.Popups.IAPFailedText,
                                ScriptLocalization.Popups.IAPFailedButton,
                                null);
                        }
                    });
                });

            // Shows or hides the levels panel, and the label names what the next tap will do: '<
            // Open >' while the panel is closed, '< Close >' while it is open.
            _disableLevelsButton.SafeAddListenerWithTap(() =>
            {
                if (_settingsLevelsPanel.activeSelf)
                {
                    _diableLevelsButtonLabel.text = "< Open >";
                    _settingsLevelsPanel.SetActive(false);
                }
                else
                {
                    _diableLevelsButtonLabel.text = "< Close >";
                    _settingsLevelsPanel.SetActive(true);
                }
            });

            // Same open and close pattern as the levels button, applied to the passengers panel.
            _enablePassengersButton.SafeAddListenerWithTap(() =>
            {
                if (_settingsPassengerPanel.activeSelf)
                {
                    _enablePassengersButtonLabel.text = "< Open >";
                    _settingsPassengerPanel.SetActive(false);
                }
                else
                {
                    _enablePassengersButtonLabel.text = "< Close >";
                    _settingsPassengerPanel.SetActive(true);
                }
            });

            _enableObjectiveCompleteButton
                .SafeAddListenerWithTap(() => { _gameManager.EnableDebug(); });
            // This flag is only ever set to true here; nothing on this screen sets it back to
            // false.
            _enableTransparentUIButton.SafeAddListenerWithTap(() => { _screenManager.UseDebugTransparentUI = true; });
        }

        protected override void Initialize()
        {
           
            // Fills the manager fields that the Start handlers and Show read.
            _gameManager = this.GetGameManager();
            _storeService = this.GetStoreService();
            _screenManager = this.GetScreenManager();

            // Setup creates the section's local settings copy and game manager reference;
            // ConnectLevelToggle and ConnectPassengerToggle below use both, so Setup must come
            // first.
            _settingsSection.Setup();

            // Clearing both panels first means each run of Initialize leaves exactly one toggle
            // per stage and per passenger, with no leftovers from the scene or an earlier run.
            _settingsLevelsPanel.transform.DestroyAllChildren();
            _settingsPassengerPanel.transform.DestroyAllChildren();
            // The debug settings button starts hidden.
            _debugSettingsButton.gameObject.SetActive(false);
            
            _debugSettingsButton.gameObject.SetActive(false);

            // Each stage gets a toggle labelled with its Id, and the section wires it so that a
            // checked box marks the stage as ignored; for example, three stages produce three
            // LevelToggle children.
            foreach (Stage stage in ContentManager.Stages)
            {
                var stageToggle = Instantiate(_uiLevelTogglePrefab, _settingsLevelsPanel.transform);
                stageToggle.name = "LevelToggle";

                var stageLabel = stageToggle.GetComponentInChildren<TextMeshProUGUI>();
                stageLabel.text = stage.Id;

                var stageCheckbox = stageToggle.GetComponentInChildren<Toggle>();

                _settingsSection.ConnectLevelToggle(stageCheckbox, stage);
            }

            // Passenger toggles are labelled by ColorId; the section treats a checked box as a
            // locked passenger.
            foreach (PassengerSetup passenger in ContentManager.Stages.PossiblePassengers)
            {
                var passengerToggle = Instantiate(_uiLevelTogglePrefab, _settingsPassengerPanel.transform);
                passengerToggle.name = "PassengerToggle";

                var passengerLabel = passengerToggle.GetComponentInChildren<TextMeshProUGUI>();
                passengerLabel.text = passenger.ColorId;

                var passengerCheckbox = passengerToggle.GetComponentInChildren<Toggle>();

                _settingsSection.ConnectPassengerToggle(passengerCheckbox, passenger);
            }
        }

        public override void Show(IPanelSubmitResult result, IGUITheme theme, bool isBackNav = false)
        {
            // Rereads the stored settings into the section so the toggles reflect any changes made
            // since the last Show.
            _settingsSection.Update();

            _versionInfoLabel.text = _gameManager.VersionInfo;

            ToggleLockButtons();

            foreach (var group in _layoutGroups)
            {
                // Spacing scales with screen width: a 1080 pixel wide screen gives 1080 / 25 =
                // 43.2 per gap, and ForceRefresh is called after each change.
                group.spacing = Screen.width / 25f;
                group.ForceRefresh();
            }

            // The base Show runs last, after all content has been updated.
            base.Show(result, theme, isBackNav);
        }

        /// <summary>
        /// Sends all logs with the flag set to true, then confirms with a fixed English popup whose
        /// texts are not localized.
        /// </summary>
        private void SendAllLogs()
        {
            _gameManager.SendAllLogs(true);
            GenericPopup popup = _screenManager.ShowPopup<GenericPopup>();
            popup.Init("Publish logs", "Logs has been sent. Thank you!", null, "OK");
        }

        private void ToggleLockButtons()
        {
            // All returns true for an empty sequence, so with no available lifts the lock panel is
            // shown and the unlock panel is hidden.
            bool isUnlocked = _gameManager.AvailableLifts.All(l => l.IsOwned);

            _unlockPanel.SetActive(!isUnlocked);
            _lockPanel.SetActive(isUnlocked);
        }
    }
}
