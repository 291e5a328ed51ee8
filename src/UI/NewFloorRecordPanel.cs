/*
 * Shows a popup for a new top-floor record, writes the floor into six labels and lets the player
 * share a screenshot of part of the panel through the native share sheet. The two Init overloads
 * set the mode. After a failed objective it uses the stored highest floor, and closing moves on to
 * the game-over screen and clears the new-record state. During play it uses the floor passed in
 * and plays a sound, and closing leads nowhere further. Initialize caches the managers that Init
 * and the button handlers use.
 */
namespace Valdaro.UI
{
    using System.Collections;
    using System.IO;
    using DG.Tweening;
    using Fox.Extensions;
    using Fox.UI;
    using I2.Loc;
    using JetBrains.Annotations;
    using Valdaro.Core;
    using Valdaro.Gameplay;
    using Valdaro.Services;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using VoxelBusters.NativePlugins;
    using VoxelBusters.NativePlugins.Internal;
    using VoxelBusters.NativePlugins.Sharing;
    using Object = UnityEngine.Object;

    public class NewFloorRecordPanel : ScreenBaseOverride
    {
        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _headlineBackgroundLabel;
        
        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _headlineLabel;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _shareBackgroundLabel;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _shareLabel;

        [UsedImplicitly]
        [SerializeField]
        private Button _shareButton;

        [UsedImplicitly]
        [SerializeField]
        private Image _blackBackground;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _screenShotRenderRect;

        [UsedImplicitly]
        [SerializeField]
        private Canvas _canvas;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _sheetShareLabel;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _sheetShareLabelBG;

        /// <summary>
        /// Kept only so it can be handed to GameOverPanel when the popup closes outside play.
        /// </summary>
        private ObjectiveFailedData _failedData;
        private StageOutroCompletedData _outroCompletedData;
        private ValdaroScreenManager _screenManager;
        private IAdsManager _adManager;
        private IGameManager _gameManager;
        /// <summary>
        /// Used only for the labels; the share text in ShareScoreAsync reads HighestFloor in both
        /// modes.
        /// </summary>
        private int _progressFloor;
        /// <summary>
        /// Chooses what closing does: true after Init(int), false after Init(ObjectiveFailedData).
        /// </summary>
        private bool _isInGame;

        protected override void Initialize()
        {
            base.Initialize();
            _screenManager = this.GetScreenManager();
            _gameManager = this.GetGameManager();
            _adManager = this.GetAdsManager();
        }

        private void Start()
        {
            _shareButton.SafeAddListenerWithTap(ShareScore);
        }

        public void Init(ObjectiveFailedData data)
        {
            _failedData = data;
            _isInGame = false;

            // Takes the floor from user stats, not from data; with HighestFloor 42, every label is
            // formatted with 42.
            var floor = _gameManager.UserStats.HighestFloor;
            _headlineLabel.SetText(string.Format(ScriptLocalization.Popups.TopFloorRecordHeadFloor, floor));
            _headlineBackgroundLabel.SetText(string.Format(ScriptLocalization.Popups.TopFloorRecordHeadFloor, floor));
            _shareBackgroundLabel.SetText(string.Format(ScriptLocalization.Popups.TopFloorRecordShareFloor, floor));
            _shareLabel.SetText(string.Format(ScriptLocalization.Popups.TopFloorRecordShareFloor, floor));
            _sheetShareLabel.SetText(string.Format(ScriptLocalization.Popups.TopFloorRecordShareFloor, floor));
            _sheetShareLabelBG.SetText(string.Format(ScriptLocalization.Popups.TopFloorRecordShareFloor, floor));
        }

        public void Init(int floor)
        {
            _isInGame = true;
            _progressFloor = floor;
            _headlineLabel.SetText(string.Format(ScriptLocalization.Popups.TopFloorRecordHeadFloor, _progressFloor));
            _headlineBackgroundLabel.SetText(string.Format(ScriptLocalization.Popups.TopFloorRecordHeadFloor, _progressFloor));
            _shareBackgroundLabel.SetText(string.Format(ScriptLocalization.Popups.TopFloorRecordShareFloor, _progressFloor));
            _shareLabel.SetText(string.Format(ScriptLocalization.Popups.TopFloorRecordShareFloor, _progressFloor));
            _sheetShareLabel.SetText(string.Format(ScriptLocalization.Popups.TopFloorRecordShareFloor, _progressFloor));
            _sheetShareLabelBG.SetText(string.Format(ScriptLocalization.Popups.TopFloorRecordShareFloor, _progressFloor));
            this.GetSoundManager()?.PlayClip("ShareMilestoneFloor");
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);
            _blackBackground.DOFade(0.7f, 0.5f);
            // The capture area stays hidden while the popup is shown and is switched on only while
            // a screenshot is taken.
            _screenShotRenderRect.gameObject.SetActive(false);
        }

        protected override void CancelButtonClicked()
        {
            base.CancelButtonClicked();
            // Runs after the base cancel handling, so the popup is already closing when the next
            // screen is chosen.
            ProceedButton(_isInGame);
        }

        private void ProceedButton(bool isInGame)
        {
            if (!isInGame)
            {
                var gameOverPanel = _screenManager.ShowScreen<GameOverPanel>();
                gameOverPanel.Init(_failedData);
                // Clears the game manager's new-record state once the game-over screen has been
                // shown.
                _gameManager.ResetHasNewFloorRecord();
            }
        }

        private void ShareScore()
        {
            // The path lies under persistent data, but ShareScoreAsync writes it only when running
            // in the editor.
            StartCoroutine(ShareScoreAsync(Application.persistentDataPath + "/floorShare.png"));
        }

        private IEnumerator ShareScoreAsync(string filePath)
        {
            // Read before the capture, so the share text and the analytics report use the same
            // floor.
            var floor = _gameManager.UserStats.HighestFloor;

            _screenShotRenderRect.gameObject.SetActive(true);
            // Frame must pass for layout to be calculated
            yield return 0;
            // After the layout frame, rendering has to finish, because ReadPixels copies from the
            // current render target.
            yield return new WaitForEndOfFrame();

            // Width and height are cut to whole pixels for the texture, so a 512.7 by 300.2 rect
            // gives a 512 by 300 texture. The read rect starts at the rect's lower-left corner.
            var rect = _screenShotRenderRect.GetScreenSpacePixelRect(_canvas);
            var sshot = new Texture2D((int) rect.width, (int) rect.height);
            sshot.ReadPixels(new Rect(rect.min.x, rect.min.y, rect.width, rect.height), 0, 0);
            // Apply uploads the copied pixels to the texture before it is encoded or attached.
            sshot.Apply();

            // In the editor the capture is also written to a file.
            if (Application.isEditor && !string.IsNullOrEmpty(filePath))
            {
                var bytes = sshot.EncodeToPNG();
                File.WriteAllBytes(filePath, bytes);
            }

            // Hidden again straight after the capture, before the share sheet opens.
            _screenShotRenderRect.gameObject.SetActive(false);

            var floorShareSheet = new ShareSheet
            {
                Text = string.Format(ScriptLocalization.Popups.TopFloorShareSheetText, floor)
            };
            floorShareSheet.AttachImage(sshot);
            // The sheet's popover is anchored at where the player last touched.
            NPBinding.UI.SetPopoverPointAtLastTouchPosition();
            NPBinding.Sharing.ShowView(floorShareSheet, FinishedSharing);
            // The sheet has taken the image, so the capture is released at the end of the frame.
            Object.Destroy(sshot);

            // Reported as soon as the sheet is opened, whatever the share result turns out to be.
            this.GetAnalyticsManager().ReportFloorRecordShare(floor);
        }

        // Declaring callback
        private void FinishedSharing(eShareResult result)
        {
            Debug.Log("Sharing succeeded");
        }

        public override void Hide(bool wasBack)
        {
            base.Hide(wasBack);
            // Fades the dim background back out from the 0.7 alpha set in Show.
            _blackBackground.DOFade(0, 0.3f);
        }
    }
}
