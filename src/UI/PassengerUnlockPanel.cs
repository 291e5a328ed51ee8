/*
 * Shows the passengers unlocked on the previous stage, then offers a share card that can be
 * captured as an image and sent through the native share sheet. Show reads the session's unlocked
 * variations. With none, it hides itself and fires the menu button. Otherwise it fills the card
 * from the first variation, animates the title, and slides the buttons and card in after a bio
 * popup closes. The share and close buttons move the card between hidden and shown, and
 * _shareImageIsShowing decides whether a share tap reveals the card or shares it. Init wires the
 * menu button's navigation, which Show's empty path also triggers, so Init belongs before Show.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

namespace Valdaro.UI
{
    public class PassengerUnlockPanel : ScreenBaseOverride
    {
        [UsedImplicitly][SerializeField] private Button _menuButton;
        [UsedImplicitly][SerializeField] private RectTransform _movableRect;
        [UsedImplicitly][SerializeField] private TMPro.TextMeshProUGUI _titleLabel;
        [UsedImplicitly][SerializeField] private TMPro.TextMeshProUGUI _titleBackLabel;
        [UsedImplicitly][SerializeField] private List<PassengerImageVisualiser> _passengers;
        [UsedImplicitly][SerializeField] private RectTransform _bottomButtonsRect;
        [UsedImplicitly][SerializeField] private RectTransform _shareImageHolder;
        [UsedImplicitly][SerializeField] private Image _shareImage;
        [UsedImplicitly][SerializeField] private Button _closeShareButton;
        [UsedImplicitly][SerializeField] private Button _shareButton;
        [UsedImplicitly][SerializeField] private Button _shareImageButton;
        [UsedImplicitly][SerializeField] private TMPro.TextMeshProUGUI _iJustUnlockedBackgroundLabel;
        [UsedImplicitly][SerializeField] private TMPro.TextMeshProUGUI _shareImageLabelBackground;
        
        // Used for rendering a screenshot of the share image.
        [UsedImplicitly][SerializeField] private RectTransform _screenShotRenderRect;
        [UsedImplicitly] [SerializeField] private Canvas _canvas;
        /// <summary>
        /// Set true only when a reveal rotation completes, and cleared as soon as closing starts;
        /// it decides whether the share button reveals or shares.
        /// </summary>
        private bool _shareImageIsShowing;
        [UsedImplicitly] [SerializeField] private Image _bigShareSprite;

        private ValdaroScreenManager _screenManager;
        private AnalyticsManager _analyticsManager;

        protected override void Initialize()
        {
            _screenManager = this.GetScreenManager();
            // _analyticsManager is set only here, and the share coroutine reports through it.
            _analyticsManager = this.GetAnalyticsManager();
        }

        [UsedImplicitly]
        void Start()
        {
            _screenManager = this.GetScreenManager();

            // Closing drops the card to y -330 and tilts it -90 degrees. Input stays blocked until
            // the 0.5 s move completes, so a tap can't start a second tween on the same holder.
            _closeShareButton.SafeAddListenerWithTap(() =>
            {
                _screenManager.CanvasGroup.interactable = false;
                _shareImageIsShowing = false;
                
                _shareImageHolder.DOAnchorPosY(-330, 0.5f).onComplete = () => { _screenManager.CanvasGroup.interactable = true; };
                _shareImageHolder.DOLocalRotate(new Vector3(0,0,-90), 0.5f);
            });
            
            _shareButton.SafeAddListenerWithTap(() =>
            {
                // The first tap raises the card to y 150 and rights it. Only a tap after that
                // reveal has completed shares it.
                if (!_shareImageIsShowing)
                {  
                    _screenManager.CanvasGroup.interactable = false;
                    
                    _shareImageHolder.DOAnchorPosY(150, 0.4f).SetEase(Ease.OutSine);
                    _shareImageHolder.DOLocalRotate(Vector3.zero, 0.6f).SetEase(Ease.OutBack).onComplete = () =>
                    {
                        _shareImageIsShowing = true;
                        _screenManager.CanvasGroup.interactable = true;
                    };
                }
                else
                {
                    SharePassengerUnlock();   
                }
            });

            // Tapping the card itself shares only while it is fully shown; while it is hidden or
            // still revealing, the tap does nothing.
            _shareImageButton.SafeAddListenerWithTap(() =>
            {
                if (_shareImageIsShowing)
                {
                    SharePassengerUnlock();
                }
            });
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            // The render rect stays inactive except during a capture.
            _screenShotRenderRect.gameObject.SetActive(false);
            
            var unlockedPassengerVariations = this.GetGameManager().Session.PreviousStage.UnlockedPassengerVariations;
            
            if (unlockedPassengerVariations != null && unlockedPassengerVariations.Count > 0)
            {
                // Zero-duration tweens snap the buttons and card to their hidden start positions,
                // so every Show starts from the same layout.
                _bottomButtonsRect.DOAnchorPosY(-150, 0);
                _shareImageHolder.DOAnchorPosY(-200, 0);
                _shareImageHolder.DOLocalRotate(new Vector3(0,0,-90), 0);
                _iJustUnlockedBackgroundLabel.color = unlockedPassengerVariations[0].ShareImageLabelBackgroundColor;
                _shareImageLabelBackground.color = unlockedPassengerVariations[0].ShareImageLabelBackgroundColor;
                _shareImage.sprite = unlockedPassengerVariations[0].ShareImage;
                _bigShareSprite.sprite = unlockedPassengerVariations[0].ShareImage;
                // With From(), the titles start at y 400 and ease back to their laid-out
                // positions, beginning 0.5 s after Show.
                _titleLabel.rectTransform.DOAnchorPosY(400, 0.35f).SetEase(Ease.OutCubic).From().SetDelay(0.5f);
                _titleBackLabel.rectTransform.DOAnchorPosY(400, 0.35f).SetEase(Ease.OutCubic).From().SetDelay(0.5f);
                this.GetSoundManager().PlayClip("PassengerUnlockHeadingAppear", 0.5f);
                
                var buttonsMoveInDuration = 0.3f;

                // Three seconds in, the bio popup for the first variation opens. Its closing
                // callback slides the buttons up to 220 over 0.3 s and brings the card in after
                // the same 0.3 s delay; the card becomes shareable when its rotation ends.
                Delay(3f, () =>
                {
                    this.GetScreenManager().ShowPopup<BioPopup>().Init(unlockedPassengerVariations[0].Id, null, () =>
                    {
                        _bottomButtonsRect.DOAnchorPosY(220, buttonsMoveInDuration).SetEase(Ease.InOutSine);
                        _shareImageHolder.DOAnchorPosY(150, 0.4f).SetEase(Ease.OutSine).SetDelay(buttonsMoveInDuration);
                        _shareImageHolder.DOLocalRotate(Vector3.zero, 0.6f).SetEase(Ease.OutBack).SetDelay(buttonsMoveInDuration).onComplete = () =>
                        {
                            _shareImageIsShowing = true;
                        };
                    });
                });

                base.Show(previousPanelResult, theme, isBackNav);
            }
            else
            {
                // With nothing unlocked, the panel skips itself by hiding and invoking the menu
                // button's handlers, which lead to another screen only if Init has added them.
                Delay(0f, () =>
                {
                    gameObject.SetActive(false);
                    _menuButton.onClick.Invoke();
                });
            }
        }

        /// <summary>
        /// With null data, the menu button goes to the selection screen; otherwise it opens the
        /// stage completed screen with the outro data.
        /// </summary>
        public void Init(StageOutroCompletedData data = null)
        {
            _menuButton.SafeAddListenerWithTap(() =>
            {
                if (data == null)
                {
                    this.GetScreenManager().ShowScreen<SelectionPanel>();
                }
                else
                {
                    this.GetScreenManager().ShowScreen<StageCompletedPanel>().Init(data);
                }
            });
        }

        private void SharePassengerUnlock()
        {
            var filePath = Application.persistentDataPath + "/newPassengerShare.png";
            StartCoroutine(SharePassengerUnlockAsync(filePath));
        }

        private IEnumerator SharePassengerUnlockAsync(string filePath)
        {
            // Activating the render rect and then waiting one frame and the end of the next lets
            // it lay out and draw before ReadPixels copies from the current render target.
            _screenShotRenderRect.gameObject.SetActive(true);
            yield return 0;
            yield return new WaitForEndOfFrame();
            
            var rect = _screenShotRenderRect.GetScreenSpacePixelRect(_canvas);
            
            
            // The (int) casts truncate the size, so a rect 300.7 pixels wide gives a 300 pixel
            // texture.
            var screenImage = new Texture2D((int) rect.width, (int) rect.height);
            screenImage.ReadPixels(new Rect(rect.min.x, rect.min.y, rect.width, rect.height), 0, 0);
            screenImage.Apply();
            
            // The PNG is written to disk only in the editor; on devices the texture goes straight
            // to the share sheet.
            if (Application.isEditor && !string.IsNullOrEmpty(filePath))
            {
                var btes = screenImage.EncodeToPNG();
                File.WriteAllBytes(filePath, btes);
            }
            
            _screenShotRenderRect.gameObject.SetActive(false);
            
            var unlockSheet = new ShareSheet {Text = ScriptLocalization.PassengerUnlockedPanel.ShareText};
            unlockSheet.AttachImage(screenImage);
            NPBinding.UI.SetPopoverPointAtLastTouchPosition();
            NPBinding.Sharing.ShowView(unlockSheet, FinishedSharing);
            // The sheet has taken the image, so the capture is released at the end of the frame.
            Destroy(screenImage);
            
            // The analytics report runs right after the sheet is opened, not when the user
            // finishes sharing.
            var unlockedPassengers = this.GetGameManager().Session.PreviousStage.UnlockedPassengerVariations;
            // Ids are joined with a comma and space, so ids A and B report as "A, B".
            var names = unlockedPassengers.Select(pv => pv.Id).Aggregate((current, next) => current + ", " + next);
            _analyticsManager.ReportPassengerUnlockShare(names);
        }

        private void FinishedSharing(eShareResult result)
        {
            Debug.Log("Sharing succeeded");
        }
    }
}
