/*
 * Offers to resume a run from a checkpoint stage or to restart it. Both buttons hide the popup,
 * play the menu clip, show the HUD and call StartNextObjective. Resume passes checkpointStage and
 * restart passes null. Service references are fetched in Start, so a button must not be tapped
 * before Start has run.
 */
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.UI;
using static Valdaro.Core.ContentManager;

namespace Valdaro.UI {
    public class CheckpointPopup : PopupBase {
        
        [UsedImplicitly]
        [SerializeField] private Button _resumeButton = default;
        
        [UsedImplicitly]
        [SerializeField] private Button _restartButton = default;

        private Services.IGameManager _gameManager;
        private ValdaroScreenManager _screenManager;
        private Services.ISoundManager _soundManager;
        private Services.IAdsManager _adsManager;


        void Start()
        {
            _gameManager = this.GetGameManager();
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();
            _adsManager = this.GetAdsManager();
        }
        
        
        public void Init(Stage checkpointStage, UnityEngine.Events.UnityAction cancelAction = null ) {

            _restartButton.SafeAddListenerWithTap(() => {
                Hide( false);
                // An ad plays first only when the play-press count is at least 5, ads are not
                // disabled, and the game constant enables them. Whatever the ad result, its
                // callback resets the press count and then starts play.
                if (_gameManager.UserStats.CurrentPlayButtonPresses >= 5 && !_gameManager.UserStats.AdsDisabled && ContentManager.GameConstants.UseAdsEveryXPlay)
                {
                    _soundManager.PlayClip("MainMenuPlay");
                    _adsManager.ShowAd(null, (session, result) => {
                        _gameManager.ResetPlayButtonPressesStats();
                        _screenManager.ShowScreen<HUDPanel>();
                        _gameManager.StartNextObjective( null);
                    });
                }
                else
                {
                    _soundManager.PlayClip("MainMenuPlay");
                    _screenManager.ShowScreen<HUDPanel>();
                    _gameManager.StartNextObjective( null);
                }
            });
            
            _resumeButton.SafeAddListenerWithTap(() => {
                Hide( false);
                // Same ad rule as restart; the only difference is that checkpointStage is passed
                // to StartNextObjective.
                if (_gameManager.UserStats.CurrentPlayButtonPresses >= 5 && !_gameManager.UserStats.AdsDisabled && ContentManager.GameConstants.UseAdsEveryXPlay)
                {
                    _soundManager.PlayClip("MainMenuPlay");
                    _adsManager.ShowAd(null, (session, result) => {
                        _gameManager.ResetPlayButtonPressesStats();
                        _screenManager.ShowScreen<HUDPanel>();
                        _gameManager.StartNextObjective( checkpointStage);
                    });
                }
                else
                {
                    _soundManager.PlayClip("MainMenuPlay");
                    _screenManager.ShowScreen<HUDPanel>();
                    _gameManager.StartNextObjective( checkpointStage);
                }
            });
            
            // Back hides with true, unlike the buttons' Hide(false), and then runs the optional
            // cancelAction.
            BackButton.SafeAddListeners( () => Hide( true), cancelAction);
        }
    }
}
