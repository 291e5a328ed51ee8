/*
 * Extends the base screen manager with the game's screen flow, transition sounds, a loader overlay
 * and a full-screen cover image. Awake subscribes to game manager events. Game over leads to a
 * tutorial restart, the record popup or the game-over screen. Stage completion preloads the final
 * cutscene. Outro completion leads to the progress screen, an ad or the cutscene. The start screen
 * depends on tutorial state, with a skip window outside external builds. A single overlay image
 * acts both as the white start cover and as a black background.
 */
namespace Valdaro.UI
{
    using System;
    using System.Collections;
    using System.Linq;
    using Valdaro.Core;
    using Valdaro.Gameplay;
    using Valdaro.Services;
    using DG.Tweening;
    using Fox.Extensions;
    using Fox.UI;
    using I2.Loc;
    using JetBrains.Annotations;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;
    using UnityEngine.Advertisements;
    using Fox;

    public class ValdaroScreenManager : ScreenManager
    {
        [UsedImplicitly]
        [SerializeField]
        private Transform _placementDummy = null;

        [UsedImplicitly]
        [SerializeField]
        private Image _whiteOnStartOverlay = null;

        [UsedImplicitly]
        [SerializeField]
        private Color _debugSkipColor;

        [UsedImplicitly]
        [SerializeField]
        private Image _loaderBackgroundImage = null;

        [UsedImplicitly]
        [SerializeField]
        private Image _loaderBackgroundSpinner = null;

        [UsedImplicitly]
        [SerializeField]
        private LiftScroller _liftScroller = null;

        /// <summary>
        /// Cloud build target names that count as external; on these AddStartScreen never offers
        /// the tutorial skip.
        /// </summary>
        private string[] _externalTargetNames = new[] { 
            "calteren-external",
            "android" 
        };

        private IGameManager _gameManager;
        private ISoundManager _soundManager;
        private IAdsManager _adsManager;
        /// <summary>
        /// Set by LoadCutscene on the final stage and awaited by StartCutscene, which relies on
        /// StageCompleted arriving before StageOutroCompleted.
        /// </summary>
        private AsyncOperation _cutsceneLoadOperation;

        public Transform PlacementDummy => _placementDummy;

        public override bool IsReady => _gameManager.IsReady;

        public bool IsShowingLoadingPanel { get; private set; }

        public bool UseDebugTransparentUI { get; set; }

        /// <summary>
        /// Multi-touch is turned on whenever tutorial skip is allowed, because the skip gesture
        /// needs three touches.
        /// </summary>
        protected override bool EnableMultiTouch =>
            ContentManager.GameConstants.StartValues.AllowTutorialSkip || base.EnableMultiTouch;

        [UsedImplicitly]
        private void Awake()
        {
            _gameManager = this.GetGameManager();
            // These handlers run for the manager's lifetime; each game event picks the next screen
            // here.
            _gameManager.GameOver += ShowGameOverScreen;
            _gameManager.StageCompleted += LoadCutscene;
            _gameManager.StageOutroCompleted += ShowProgressScreen;
            _soundManager = this.GetSoundManager();
            _adsManager = this.GetAdsManager();
            // The canvas starts hidden and the start overlay fully opaque; the loader images start
            // invisible until ShowValdaroLoader fades them in.
            Canvas.enabled = false;
            _whiteOnStartOverlay.SetAlpha(1);
            _loaderBackgroundImage.SetAlpha(0);
            _loaderBackgroundSpinner.SetAlpha(0);
        }

        protected override void AddStartScreen()
        {
            var isExternalBuild = _externalTargetNames.Contains(RuntimeBuildInfo.Manifest.CloudBuildTargetName);
            var shouldCheckForTutorialSkip = !isExternalBuild && ContentManager.GameConstants.StartValues.AllowTutorialSkip;
            // The skip window appears only when skipping is allowed, the build is not external and
            // the tutorial is not yet completed.
            if (shouldCheckForTutorialSkip && !_gameManager.UserStats.HasCompletedTutorial)
            {
                // During the 1 s color tween, each update checks for the skip gesture (three
                // touches, or mouse held in the editor). The start screen follows when the tween
                // completes, whether or not the player skipped.
                _whiteOnStartOverlay.DOColor(_debugSkipColor, 1).SetLoops(1, LoopType.Yoyo).OnUpdate(
                    () =>
                    {
                        if (Input.touchCount >= 3 || (Application.isEditor && Input.GetMouseButton(0)))
                        {
                            _gameManager.SkipTutorial();
                        }
                    }).OnComplete(ProceedToCorrectScreen);
            }
            else
            {
                ProceedToCorrectScreen();
            }
        }

        /// <summary>
        /// Calls the base method directly and so skips the zoom-in sound that the ShowScreen
        /// override adds.
        /// </summary>
        public TScreen ShowScreenNoAudio<TScreen>(IPanelSubmitResult content = null) where TScreen : ScreenBase
        {
            return base.ShowScreen<TScreen>(content);
        }

        public override TScreen ShowScreen<TScreen>(IPanelSubmitResult content = null)
        {
            _soundManager.PlayClip("TransitionZoomIn");
            return base.ShowScreen<TScreen>(content);
        }

        public override void HideScreen(ScreenBase screenToHide, bool wasBack = false)
        {
            base.HideScreen(screenToHide, wasBack);

            _soundManager.PlayClip("TransitionZoomOut");
        }

        public override TPopup ShowPopup<TPopup>()
        {
            _soundManager.PlayClip("PopUpOpen");
            var popup = base.ShowPopup<TPopup>();
            // Subscribed on each popup instance, so every popup plays the close sound when it
            // hides.
            popup.Hiding += () => { _soundManager.PlayClip("PopUpClose"); };
            return popup;
        }

        public override void NavigateBack()
        {
            base.NavigateBack();

            this.GetSoundManager().PlayClip("ButtonBackTap");
        }

        private void ProceedToCorrectScreen()
        {
            // A returning player gets the selection screen and the overlay fades after 1 s. A new
            // player gets the HUD with the first objective started, and the fade starts after 0.5
            // s.
            var alphaDelay = 1f;
            if (_gameManager.UserStats.HasCompletedTutorial)
            {
                ShowScreenNoAudio<SelectionPanel>();
            }
            else
            {
                alphaDelay = 0.5f;
                ShowScreenNoAudio<HUDPanel>();
                _gameManager.StartNextObjective();
            }

            // Moved to the top so the cover stays above the screen that was just opened while it
            // fades.
            _whiteOnStartOverlay.transform.SetAsLastSibling();
            _whiteOnStartOverlay.DOFade(0f, 1f).SetDelay(alphaDelay);
        }

        private void ShowProgressScreen(StageOutroCompletedData data)
        {
            // Checks run in order: tutorial, final stage, ad, then plain progress, so neither a
            // tutorial nor a final stage ever shows an ad.
            if (data.StageSession.Stage.IsTutorial)
            {
                ShowScreenAsync<ProgressPanel>(0.75f, p => p.AnimateIntro());
            }
            else if (data.WasFinalStage)
            {
                StartCoroutine(StartCutscene());
            }
            else if (data.StageSession.Stage.ShowAdOnCompletion && !_gameManager.UserStats.AdsDisabled &&
                     ContentManager.GameConstants.UseAdsOnStageComplete)
            {
                // Every stage except "Gold Mine" and "Subway" requests the rewarded video ad.
                var isRewardVideo = !(data.StageSession.Stage.Id == "Gold Mine" || data.StageSession.Stage.Id == "Subway");
                // The ad result is not read; when the callback fires, the progress screen opens
                // with no delay.
                _adsManager.ShowAd(_gameManager.StageSession, (related, res) =>
                {
                    HandleStageCompletedAdResult(data);
                }, isRewardVideo);
            }
            else
            {
                ShowScreenAsync<ProgressPanel>(0.75f, screen => screen.AnimateProgress(data));
            }
        }

        private void LoadCutscene(StageCompletedData data)
        {
            if (data.WasFinalStage)
            {
                _cutsceneLoadOperation = SceneManager.LoadSceneAsync("Cutscene_Crown", LoadSceneMode.Additive);
            }
        }
        private IEnumerator StartCutscene()
        {
            // Waits at least 1 s, then checks every frame until the additive cutscene load has
            // finished.
            yield return new WaitForSeconds(1f);
            while (!_cutsceneLoadOperation.isDone)
            {
                yield return null;
            }
            var cutsceneController = FindObjectOfType<CutsceneController>();
            // Uses the first CutsceneController found, and the end panel opens only when the
            // cutscene calls back.
            cutsceneController.StartCutscene(() => { ShowScreen<EndPanel>(); });
        }

        private void HandleStageCompletedAdResult(StageOutroCompletedData data)
        {
            ShowScreenAsync<ProgressPanel>(
                0, screen => screen.AnimateProgress(data));
        }

        private void ShowGameOverScreen(ObjectiveFailedData data)
        {
            // A failed tutorial never shows a game-over screen. After a 1.3 s delay and a fade to
            // black, the game restarts and resumes behind the fade-back.
            if (data.Stage.IsTutorial)
            {
                Delay(1.3f,
                    () => FadeToBlack(1.25f, 1.0f,
                        () =>
                        {
                            _gameManager.Restart();
                            _gameManager.Resume();
                            FadeFromBlack();
                        }));
            }
            else if (_gameManager.UserStats.HasNewRecord)
            {
                // We reached a new floor record, show extra panel to let the user share it
                Delay(2f, () =>
                {
                    // The record popup shows first, and its close handler leads on to
                    // GameOverPanel with the same data.
                    var floorRecordPanel = ShowScreen<NewFloorRecordPanel>();
                    floorRecordPanel.Init(data);
                });
            }
            else
            {
                // Without a new record, the game-over screen is shown after 2.4 s.
                ShowScreenAsync<GameOverPanel>(2.4f, screen => screen.Init(data));
            }
        }

        /// <summary>
        /// Blocks input and fades in a dimmed background with a spinner. Hiding must be done
        /// through HideValdaroLoader, which restores interactivity.
        /// </summary>
        public void ShowValdaroLoader(bool pauseLiftScroller = false, float duration = 0.5f)
        {
            if (pauseLiftScroller)
            {
                _liftScroller.enabled = false;
            }

            IsShowingLoadingPanel = true;

            // Brought to the top so the dim background covers every screen; HideValdaroLoader
            // sends it back to first sibling.
            _loaderBackgroundImage.transform.gameObject.transform.SetAsLastSibling();
            // Turning off interactable on the canvas group blocks input to every screen until
            // HideValdaroLoader turns it back on.
            CanvasGroup.interactable = false;
            _loaderBackgroundImage.DOKill();
            _loaderBackgroundImage.DOFade(0.8f, duration);
            _loaderBackgroundSpinner.DOFade(1f, duration);
        }

        public void HideValdaroLoader(bool unPauseLiftScroller = false, float duration = 0.3f)
        {
            // Clears the flag and restores input at once, even though the loader images are still
            // fading out.
            IsShowingLoadingPanel = false;

            CanvasGroup.interactable = true;

            if (unPauseLiftScroller)
            {
                _liftScroller.enabled = true;
            }

            _loaderBackgroundImage.DOKill();
            _loaderBackgroundImage.DOFade(0f, duration);
            _loaderBackgroundSpinner.DOKill();
            _loaderBackgroundSpinner.DOFade(0f, duration);
            _loaderBackgroundImage.transform.gameObject.transform.SetAsFirstSibling();
        }

        public void AddBlackBackground()
        {
            // Turns the start overlay into an opaque black cover with a zero-length fade.
            _whiteOnStartOverlay.color = Color.black;
            _whiteOnStartOverlay.DOFade(1f, 0);
        }

        public void RemoveBlackbackground()
        {
            // Returns the overlay to white at alpha 0, the state it is left in once
            // ProceedToCorrectScreen's fade ends.
            _whiteOnStartOverlay.color = Color.white;
            _whiteOnStartOverlay.DOFade(0f, 0);
        }
    }
}
