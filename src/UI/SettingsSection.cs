/*
 * Keeps a local UserSettings copy in step with the game manager's settings and binds the settings
 * toggles to it. Setup creates the copy, loads it and attaches the listeners. Each listener writes
 * one value into the copy and pushes the copy to the game manager only when it differs from the
 * stored settings. Update pulls the stored settings back into the copy and the toggles. The
 * Connect methods bind the per-stage and per-passenger toggles that the panel builds.
 */
using System;
using DG.Tweening;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.User;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Valdaro.UI
{
    [Serializable]
    public class SettingsSection
    {
        [UsedImplicitly]
        [SerializeField]
        private Toggle _leftHandToggle = null;
        [UsedImplicitly]
        [SerializeField]
        private Image _leftHandBG = null;
        [UsedImplicitly]
        [SerializeField]
        private Image _rightHandBG = null;
        [UsedImplicitly]
        [SerializeField]
        private Toggle _musicToggle = null;
        [UsedImplicitly]
        [SerializeField]
        private Toggle _sfxToggle = null;
        [UsedImplicitly]
        [SerializeField]
        private Toggle _vibroToggle = null;

        ///////

        private UserSettings _localSettings;

        private IGameManager _gameManager;

        public void Setup()
        {
            _gameManager = this.GetGameManager();
            
            _localSettings = new UserSettings();
            // Update is called before the listeners are attached, so this first sync of the
            // toggles does not reach them.
            Update();

            _leftHandToggle.SafeAddListenerWithTap(val =>
            {
                _localSettings.UseLeftHandedMode = val;

                UpdateIfNeeded();
                
                // The background images are optional, and without a left-hand image the fade is
                // skipped; otherwise the two images cross-fade over 0.3, with the chosen hand's
                // image going to full and the other to transparent.
                if (_leftHandBG == null)
                {
                    return;
                }
                
                if (val)
                {
                    _leftHandBG.DOFade(1,0.3f);
                    _rightHandBG.DOFade(0,0.3f);
                }
                else
                {
                    _leftHandBG.DOFade(0,0.3f);
                    _rightHandBG.DOFade(1,0.3f);
                }
            });
                
            _musicToggle.SafeAddListenerWithTap(val =>
            {
                _localSettings.UseMusic = val;
                UpdateIfNeeded();
            });
                
            _sfxToggle.SafeAddListenerWithTap(val =>
            {
                _localSettings.UseSfx = val;
                UpdateIfNeeded();
            });
            
            // The vibration toggle is visible only where iOSHapticFeedback reports support; its
            // listener is attached either way.
            _vibroToggle.gameObject.SetActive(iOSHapticFeedback.Instance.IsSupported());
            _vibroToggle.SafeAddListenerWithTap(val =>
            {
                _localSettings.UseVibro = val;
                UpdateIfNeeded();
            });
        }

        private void UpdateIfNeeded()
        {
            // Writes nothing when the local copy matches the stored settings, for example when a
            // toggle is set to the value it already had.
            if (_gameManager.Settings.HasChanges(_localSettings))
            {
                _gameManager.UpdateSettings(_localSettings);
            }
        }

        public void Update()
        {
            _localSettings.Read(_gameManager.Settings);
            
            _leftHandToggle.isOn = _localSettings.UseLeftHandedMode;
            _musicToggle.isOn = _localSettings.UseMusic;
            _sfxToggle.isOn = _localSettings.UseSfx;
            _vibroToggle.isOn = _localSettings.UseVibro;

            if (_leftHandBG == null)
            {
                return;
            }
            
            if (_leftHandToggle.isOn)
            {
                _leftHandBG.DOFade(1,0.3f);
                _rightHandBG.DOFade(0,0.3f);
            }
            else
            {
                _leftHandBG.DOFade(0,0.3f);
                _rightHandBG.DOFade(1,0.3f);
            }
        }


        public void ConnectLevelToggle(Toggle toggle, Stage stage)
        {
            // A checked level toggle means the stage is ignored.
            toggle.isOn = _localSettings.ShouldIgnoreStage(stage);

            toggle.SafeAddListenerWithTap(isOn =>
            {
                // Adding checks Contains first, so the Id appears at most once; unchecking removes
                // every copy of the Id.
                if (isOn && !_localSettings.IgnoredStages.Contains(stage.Id))
                {
                    _localSettings.IgnoredStages.Add(stage.Id);
                }
                else if (!isOn)
                {
                    _localSettings.IgnoredStages.RemoveAll(s => s == stage.Id);
                }

                UpdateIfNeeded();
            });
        }
        
        public void ConnectPassengerToggle(Toggle toggle, PassengerSetup passenger)
        {
            // The mapping is inverted: checked means the passenger is locked, so unchecking
            // unlocks it. These changes go straight to the game manager rather than through
            // _localSettings.
            toggle.isOn = !_gameManager.UserStats.HasPassengerUnlocked(passenger);
            
            toggle.SafeAddListenerWithTap(isOn =>
            {
                if (!isOn)
                {
                    _gameManager.UnlockPassenger(passenger);
                }
                else
                {
                    _gameManager.LockPassenger(passenger);
                }

                UpdateIfNeeded();
            });
        }
    }
}
