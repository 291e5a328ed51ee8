/*
 * A pause overlay that dims the game, refreshes the settings section and the record floor on each
 * Show, and offers quitting and a sliding tower view. The menu button asks for confirmation before
 * reporting the quit to analytics, ending the game and returning to selection. The tower expander
 * is a two-state slider tracked by _towerIsShowing. Show snaps it closed and Hidden clears the
 * flag, so each pause opens with the tower closed.
 */
using DG.Tweening;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class PausePanel : Fox.UI.ScreenBaseOverride
    {
        [UsedImplicitly] [SerializeField] private TMPro.TextMeshProUGUI _floorInfoLabel;
        [UsedImplicitly] [SerializeField] private Button _menuButton;
        
        [UsedImplicitly] [SerializeField] private Button _towerExpanderButton;
        [UsedImplicitly] [SerializeField] private RectTransform _expanderHolder;
        [UsedImplicitly] [SerializeField] private Image _towerExpanderArrowImage;
        [UsedImplicitly] [SerializeField] private Image _towerExpanderBackground;
        [UsedImplicitly] [SerializeField] private Button _towerExpanderCloseButton;
        [UsedImplicitly] [SerializeField] private Image _blackBackground;
        
        [UsedImplicitly] [SerializeField] private SettingsSection _settingsSection;
        
        private IGameManager _gameManager;
        private Fox.UI.ScreenManager _screenManager;
        private ISoundManager _soundManager;

        /// <summary>
        /// Set at the start of each open or close, so the toggle button picks the opposite action
        /// next.
        /// </summary>
        private bool _towerIsShowing;

        protected override void Initialize()
        {
            _gameManager = this.GetGameManager();
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();
            _settingsSection.Setup();

            // Quitting needs confirmation. In the final callback, the quit report reads the stage
            // session's stage and objective before QuitCurrentGame runs.
            _menuButton.SafeAddListenerWithBackTap(() =>
            {
                var popup = _screenManager.ShowPopup<GenericPopup>();
                
                popup.Init(I2.Loc.ScriptLocalization.Popups.QuitGameHead,
                    I2.Loc.ScriptLocalization.Popups.QuitGameUnsavedText,
                    I2.Loc.ScriptLocalization.Popups.QuitGameCancelButton,
                    I2.Loc.ScriptLocalization.Popups.QuitGameOKButton,
                    null, () =>
                    {
                        this.GetAnalyticsManager().ReportQuit(false, _gameManager.StageSession.Stage, _gameManager.StageSession.CurrentObjective.Objective);
                        _gameManager.QuitCurrentGame();
                        NavigateTo<SelectionPanel>();
                        
                        _soundManager.PlayClip("PauseQuit");
                    });
            });

            // The expander button opens the tower and closes it again; its close button closes it.
            _towerExpanderButton.SafeAddListenerWithTap(() =>
            {
                if (_towerIsShowing)
                {
                    HideTowerExpander();
                }
                else
                {
                    ShowTowerExpander();
                }
            });
            _towerExpanderCloseButton.SafeAddListenerWithTap(HideTowerExpander);
        }

        public override void Show(Fox.UI.IPanelSubmitResult result, Fox.UI.IGUITheme theme, bool isBackNav = false)
        {
            _blackBackground.DOFade(0.7f, 0.5f);
            _settingsSection.Update();
            
            base.Show(result, theme, isBackNav);
            // Zero-duration tweens snap the expander to its closed y of -40 and the arrow upright,
            // so the ease has no visible effect here.
            _expanderHolder.DOAnchorPosY(-40, 0).SetEase(Ease.InOutBack);
            _towerExpanderArrowImage.transform.DORotate(new Vector3(0, 0, 0), 0);
            
            _floorInfoLabel.text = _gameManager.RecordFloor.ToString();
        }

        private void ShowTowerExpander()
        {
            _towerIsShowing = true;
            _towerExpanderArrowImage.transform.DORotate(new Vector3(0, 0, -180), 0.5f);
            // Input is off during the 0.5 s slide to y 1990 and comes back when the slide
            // completes. The faded background takes raycasts, so taps don't reach what lies behind
            // the open tower.
            _screenManager.CanvasGroup.interactable = false;
            _towerExpanderBackground.DOFade(0.7f, 0.5f);
            _towerExpanderBackground.raycastTarget = true;
            _expanderHolder.DOAnchorPosY(1990, 0.5f).SetEase(Ease.InOutBack).onComplete = () =>
            {
                _screenManager.CanvasGroup.interactable = true;
            };
        }

        /// <summary>
        /// Reverses ShowTowerExpander: the arrow turns back to 0, the background fades out and
        /// stops catching raycasts, and the holder returns to -40 with input blocked until it
        /// lands.
        /// </summary>
        private void HideTowerExpander()
        {
            _towerIsShowing = false;
            _towerExpanderArrowImage.transform.DORotate(new Vector3(0, 0, 0), 0.5f);
            _towerExpanderBackground.DOFade(0f, 0.5f);
            _towerExpanderBackground.raycastTarget = false;
            _screenManager.CanvasGroup.interactable = false;
            _expanderHolder.DOAnchorPosY(-40, 0.5f).SetEase(Ease.InOutBack).onComplete = () =>
            {
                _screenManager.CanvasGroup.interactable = true;
            };
        }

        public override void Hide(bool wasBack)
        {
            base.Hide(wasBack);
            _blackBackground.DOFade(0f, 0.3f);
        }

        public override void Hidden()
        {
            base.Hidden();
            // Clears the flag so that the next Show, which snaps the holder closed, starts with
            // the toggle ready to open.
            _towerIsShowing = false;
        }
    }
}
