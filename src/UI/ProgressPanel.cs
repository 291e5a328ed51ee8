/*
 * Drives the tower-progress screen shown between stages. Show records whether a stage was just
 * unlocked and whether a checkpoint save can be offered, unless the player is returning from the
 * coin store, in which case it only restarts the auto-hide timer. AnimateIntro plays a title and
 * zoom sequence whose menu button opens PassengerUnlockPanel, while AnimateProgress zooms to the
 * stage pointer, nudges the arrow, wires the checkpoint button and starts a timed hide. Several
 * paths share _hideCoroutine: the timer, the first-time checkpoint popup and a failed save each
 * stop or restart it. Every hide path ends in HideProgressPanel, where _buttonClicked lets
 * PassengerUnlockPanel be shown only once per showing.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class ProgressPanel : ScreenBaseOverride
    {
        [UsedImplicitly]
        [SerializeField] private Button _menuButton;

        [UsedImplicitly]
        [SerializeField] private Button _invisibleMenuButton;

        [UsedImplicitly]
        [SerializeField] private RectTransform _movableRect;

        [UsedImplicitly]
        [SerializeField] private RectTransform _pointerRect;

        [UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _titleLabel;

        [UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _titleBackLabel;

        [UsedImplicitly]
        [SerializeField] private Button _saveCheckpointButton;

        [UsedImplicitly]
        [SerializeField] private TextMeshProUGUI _saveCheckpointCostLabel;

        [UsedImplicitly]
        [SerializeField] private RectTransform _saveCheckpointRect;

        [UsedImplicitly]
        [SerializeField] private TowerProgressVisualiser _towerProgressVisualizer;

        [UsedImplicitly]
        [SerializeField] private ParticleSystem _saveCheckpointParticleSystem;

        private const float ZoomScale = 1.5f;
        private const float TowerMovementDelay = 1;
        private const float TowerMovementDuration = 1.6f;
        private const float LevelFadeDuration = 0;
        private const float LevelFadeDelay = 2.1f;
        
        private AnimationCurve _menuButtonAnimationCurve;

        private bool _buttonClicked;
        
        private ValdaroScreenManager _screenManager;
        private IGameManager _gameManager;
        private ISoundManager _soundManager;
        private float _saveDelay;
        private bool _checkpointSaveAvailable;
        
        private bool _wasStageRecentlyUnlocked;
        private StageOutroCompletedData _currentStageOutroCompletedData;

        private Coroutine _hideCoroutine;

        protected override void Initialize()
        {
            base.Initialize();
            _screenManager = this.GetScreenManager();
            _gameManager = this.GetGameManager();
            _soundManager = this.GetSoundManager();
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            PanelCanvas.alpha = 1;
            _screenManager.AddBlackBackground();
            _gameManager.GameCamera.SetCameraToLiftSelectorValues(0, 0);
            base.Show(previousPanelResult, theme, isBackNav);
            
            if (!_screenManager.WasShowingScreen<CoinStorePanel>())
            {    
                // Read before PrepareForNextStage runs, so it reflects the unlock state from
                // before that call.
                _wasStageRecentlyUnlocked = _gameManager.Session.HasMoreStages &&
                                            !_gameManager.UserStats.HasUnlockedStage(_gameManager.Session.NextStage);
                _gameManager.PrepareForNextStage();
                
                var checkpointStage = ContentManager.Stages.Stages.FirstOrDefault(x => x.Id == _gameManager.UserStats.CheckpointStage);
                if (checkpointStage is not null)
                {
                    // A save is offered only when the stored checkpoint is earlier in stage order
                    // than the current stage; if no stage has the stored id, the flag keeps its
                    // previous value.
                    _checkpointSaveAvailable = checkpointStage.Order < _gameManager.StageSession.Stage.Order;
                }
            }
            else
            {
                // Coming back from the coin store skips stage preparation and just restarts a 5 s
                // hide using the data saved by the last AnimateProgress call.
                _hideCoroutine = StartCoroutine(HideProgressPanelAsync(5f, _currentStageOutroCompletedData));
            }
            
            // Reset on every showing so HideProgressPanel can open the next panel again.
            _buttonClicked = false;

            // Overshoots to about 1.22, dips to 0.8, then settles at 1, giving the menu button a
            // bouncy pop-in.
            _menuButtonAnimationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f),
                new Keyframe(0.183f, 1.2222222f, 0f, 0f),
                new Keyframe(0.333f, 0.8f, 0f, 0f),
                new Keyframe(0.517f, 1.0337777f, 0f, 0f),
                new Keyframe(0.65f, 0.979f, 0f, 0f),
                new Keyframe(0.8f, 1.0100001f, 0f, 0f),
                new Keyframe(1f, 1f, 0f, 0f));
        }

        public override void Hide(bool isBackNav = false)
        {
            base.Hide(isBackNav);
            _screenManager.RemoveBlackbackground();
        }

        public void AnimateIntro()
        {
            _soundManager.PlayStinger("TowerReveal");

            _saveCheckpointButton.gameObject.SetActive(false);
            _titleLabel.gameObject.SetActive(true);
            _titleBackLabel.gameObject.SetActive(true);
            
            // With From, the labels start at y 400 and slide to their laid-out position after a
            // 0.5 s wait.
            _titleLabel.rectTransform.DOAnchorPosY(400, 0.35f).SetEase(Ease.OutCubic).From().SetDelay(0.5f);
            _titleBackLabel.rectTransform.DOAnchorPosY(400, 0.35f).SetEase(Ease.OutCubic).From().SetDelay(0.5f);
            
            _invisibleMenuButton.gameObject.SetActive(false);
            _menuButton.gameObject.SetActive(true);

            _menuButton.SafeAddListenerWithTap(() =>
            {
                _screenManager.ShowScreen<PassengerUnlockPanel>().Init();
            });
            
            // A pivot near the top makes the zoom-out appear to shrink towards the upper part of
            // the tower.
            _movableRect.pivot = new Vector2(0.5f, 0.85f);

            Sequence sequence = DOTween.Sequence();

            // Runs 2 s idle, then 3 s scaling from 1.5 back to the current scale, then snaps the
            // pivot to the centre, then a 1 s menu button scale-in along the curve.
            sequence
                .AppendInterval(2f)
                .Append(_movableRect.DOScale(ZoomScale, 3).SetEase(Ease.InOutSine).From())
                .Append(_movableRect.DOPivotY(0.5f, 0f))
                .Append(_menuButton.transform.DOScale(0, 1).From().SetEase(_menuButtonAnimationCurve));
        }

        public void AnimateProgress(StageOutroCompletedData data)
        {
            _currentStageOutroCompletedData = data;
            
            _movableRect.anchoredPosition = Vector2.zero;
            _movableRect.localScale = Vector3.one;
            
            _menuButton.gameObject.SetActive(false);
            _titleLabel.gameObject.SetActive(false);
            _titleBackLabel.gameObject.SetActive(false);
            _saveCheckpointButton.gameObject.SetActive(false);
            _invisibleMenuButton.gameObject.SetActive(false);
            _saveCheckpointButton.transform.localScale = Vector3.zero;

            // Hides every checkpoint marker and then shows only the one for the player's saved
            // checkpoint stage.
            foreach (var stageToggle in _towerProgressVisualizer.StageToggles)
            {
                if (stageToggle.CheckpointGameObject == null)
                {
                    // A toggle without a checkpoint object (a stage that can't be one) is skipped.
                    continue;
                }
            
                stageToggle.CheckpointGameObject.SetActive(false);

                if (stageToggle.Stage == _gameManager.UserStats.CheckpointStage)
                {
                    stageToggle.CheckpointGameObject.SetActive(true);
                }
            }
            
            Action buttonAction = () =>
            {
                HideProgressPanel(_currentStageOutroCompletedData);
            };
            
            // The invisible button covers the screen so a tap ends the panel early; MoveTower
            // activates it only once the tower move finishes.
            _invisibleMenuButton.SafeAddListenerWithTap(() =>
            {
                buttonAction.Invoke();
            });

            MoveTower();

            MoveArrow();

            // Delayed by LevelFadeDelay (2.1 s) so the sound lines up with the stage fade below.
            _soundManager.PlayClip("TowerProgress", LevelFadeDelay);

            if (_wasStageRecentlyUnlocked)
            {
                var towerProgressVisualiser = GetComponentInChildren<TowerProgressVisualiser>();
                if (towerProgressVisualiser != null)
                {
                    towerProgressVisualiser.Fade(_gameManager.StageSession.Stage.Id, LevelFadeDuration, LevelFadeDelay);
                }
            }

            _saveCheckpointButton.SafeAddListenerWithTap(() =>
            {
                var currentCheckpointStage = _gameManager.UserStats.CheckpointStage;
                // The previous checkpoint was captured first so its marker can shrink away once
                // the new one is stored.
                var checkpointSaved = _gameManager.TrySaveCheckpoint(data.Session.CurrentStage.Stage);
                if (checkpointSaved)
                {
                    _saveCheckpointButton.interactable = false;
                    _saveCheckpointButton.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.OutBack);
                    
                    _soundManager.PlayClip("Checkpoint");
                    _saveCheckpointParticleSystem.gameObject.SetActive(true);

                    foreach (var stageToggle in _towerProgressVisualizer.StageToggles)
                    {
                        if (stageToggle.Stage == currentCheckpointStage)
                        {
                            stageToggle.CheckpointGameObject.transform.DOScale(Vector3.zero, 0.5f);   
                        }
                        else if (stageToggle.Stage == data.Session.CurrentStage.Stage.Id)
                        {
                            stageToggle.CheckpointGameObject.transform.localScale = Vector3.zero;
                            stageToggle.CheckpointGameObject.SetActive(true);
                            stageToggle.CheckpointGameObject.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
                        }
                    }
                }
                else
                {
                    //User wants to save checkpoint but doesnt have enough coins
                    StopCoroutine(_hideCoroutine);
                    _soundManager.PlayClip("CoinStoreOpen");
                    _screenManager.ShowScreenNoAudio<CoinStorePanel>();
                }
            });

            // With a save on offer the hide waits 5.1 + 1.5 = 6.6 s instead of 5.1 s, giving time
            // for the button.
            _saveDelay = _checkpointSaveAvailable ? ZoomScale : 0f;
            _hideCoroutine = StartCoroutine(HideProgressPanelAsync(5.1f + _saveDelay, _currentStageOutroCompletedData));

        }

        /// <summary>
        /// When a save was offered, the button is disabled and shrunk over 0.3 s and the panel
        /// waits a further 1 s before hiding.
        /// </summary>
        private IEnumerator HideProgressPanelAsync(float delay, StageOutroCompletedData data)
        {
            yield return new WaitForSeconds(delay);

            if (_checkpointSaveAvailable)
            {
                _saveCheckpointButton.interactable = false;
                _saveCheckpointButton.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.OutSine);

                yield return new WaitForSeconds(1f);
                HideProgressPanel(data);
            }
            else
            {
                HideProgressPanel(data);
            }
        }

        private void HideProgressPanel(StageOutroCompletedData data)
        {
            // Stops any tower tween still running before moving on.
            _movableRect.DOKill();
            
            // Whichever comes first, the timer or a tap, opens PassengerUnlockPanel; later calls
            // find the flag set and do nothing.
            if (!_buttonClicked)
            {
                _screenManager
                    .ShowScreen<PassengerUnlockPanel>()
                    .Init(data);
            }
            
            _buttonClicked = true;
        }

        private void MoveTower()
        {
            // Starts from half the tower height and walks up from the pointer to this panel,
            // subtracting each parent's height times the child's bottom anchor, plus an extra 10%
            // of the pointer's own parent. E.g. height 2000 gives 1000; a 1000-high parent with
            // anchor 0.4 then leaves 1000 - 400 - 100 = 500. The pointer must sit under this
            // panel's transform for the walk to end.
            var offset = _movableRect.rect.height / 2;
            
            var curRect = _pointerRect;
            
            while (curRect.transform != transform)
            {
                var outerRect = curRect.transform.parent.GetComponent<RectTransform>();
                offset -= outerRect.rect.height * curRect.anchorMin.y;

                if (curRect == _pointerRect)
                {
                    offset -= outerRect.rect.height * (0.1f);
                }
                
                curRect = outerRect;
            }

            // After the loop curRect is this panel's own rect, so its bottom anchor minus 0.2
            // scales the pointer parent's height.
            var insideOffset = -_pointerRect.transform.parent.GetComponent<RectTransform>().rect.height * (curRect.anchorMin.y - 0.2f);
            
            // Both offsets are multiplied by the zoom because the tower is drawn at 1.5 scale
            // while it moves.
            offset *= ZoomScale;
            insideOffset *= ZoomScale;
            
            _movableRect.localScale = new Vector3(ZoomScale, ZoomScale, ZoomScale);
            _movableRect.anchoredPosition += new Vector2(0, offset);

            // Relative From: after a 1 s delay the tower slides from insideOffset away back to the
            // zoomed position over 1.6 s.
            _movableRect
                .DOAnchorPosY(insideOffset, TowerMovementDuration)
                .SetEase(Ease.OutCubic)
                .From(true)
                .SetDelay(TowerMovementDelay)
                .OnComplete(() =>
                {
                    _invisibleMenuButton.gameObject.SetActive(true);
                    if (!_checkpointSaveAvailable)
                    {
                        return;
                    }
                    
                    // On the first offer, the timer stops and the info popup appears; its callback
                    // restarts a 5 s hide and shows the save button.
                    if (!_gameManager.UserStats.HasSeenCheckpointPopup)
                    {
                        StopCoroutine(_hideCoroutine);
                        _gameManager.ConfirmCheckpointPopupSeen();
                        var popup = _screenManager.ShowPopup<SaveCheckpointInfoPopup>();
                        popup.Init(() =>
                        {
                            _hideCoroutine = StartCoroutine(HideProgressPanelAsync(5f, _currentStageOutroCompletedData));
                            ShowAndEnableSaveCheckpointButton();
                        });
                    }
                    else
                    {
                        ShowAndEnableSaveCheckpointButton();
                    }
                });
        }

        private void ShowAndEnableSaveCheckpointButton()
        {
            // Formats the cost with digit grouping and turns non-breaking-space separators into
            // commas, e.g. 12500 becomes 12,500.
            _saveCheckpointCostLabel.text = $"{_gameManager.StageSession.Stage.CheckpointCost:n0}".Replace("\u00A0", ",");
            _saveCheckpointButton.gameObject.SetActive(true);
            // AnimateProgress left the button at scale zero; it can be pressed only after the
            // bounce finishes.
            _saveCheckpointButton.transform
                .DOScale(Vector3.one, 0.5f)
                .SetEase(Ease.OutBounce)
                .OnComplete(() =>
                {
                    _saveCheckpointButton.interactable = true;
                });
        }

        private void MoveArrow()
        {
            // Pauses the pointer's own looping animation while the slider moves.
            var anim = _pointerRect.GetComponentInChildren<DOTweenAnimation>();
            anim.DOPause();
            
            var pointerSlider = _pointerRect.GetComponentInParent<Slider>();
            // Raises the value by 0.02 and animates from 0.05 below that up to it, e.g. 0.5
            // becomes 0.52 and the tween runs from 0.47 after 2.5 s.
            pointerSlider.value += 0.02f;
            pointerSlider
                .DOValue(pointerSlider.value - 0.05f, 2.5f)
                .From()
                .SetDelay(2.5f)
                .SetEase(Ease.OutElastic);
            
            // Resumes the looping pointer animation after 10 s, once the elastic move is over.
            Delay(10f, () =>
            {
                anim.DORestart();
            });
        }

        public override void Hidden()
        {
            base.Hidden();
            
            // Turns the particles off so they play again the next time a save activates them.
            _saveCheckpointParticleSystem.gameObject.SetActive(false);
        }
    }
}
