using System.Linq;
using DG.Tweening;
using Fox;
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
    public class LeaderboardPanel : UIListPanel<LeaderboardItem, ILeaderboardEntry>
    {
        [UsedImplicitly]
        [SerializeField]
        private LogHelper _logger = LogHelper.CreateDefaults(nameof(LeaderboardPanel));
        
        [UsedImplicitly]
        [SerializeField]
        private int _numberOfEntriesIOS = 10;
         
        [UsedImplicitly]
        [SerializeField]
        private int _numberOfEntriesAndroid = 10;

        [UsedImplicitly]
        [SerializeField]
        private CanvasGroup _scrollGroup;

        [UsedImplicitly]
        [SerializeField]
        private LeaderboardItem _topPlayerItem;

        [UsedImplicitly]
        [SerializeField]
        private LeaderboardItem _myPlayerItem;
        
        [UsedImplicitly]
        [SerializeField]
        private GameObject _notConnectedToGameCenterGO;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _highScoresPanelGO;
        
        [UsedImplicitly]
        [SerializeField]
        private Button _connectToGameServicesButton;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _infoLabel;

        [UsedImplicitly]
        [SerializeField]
        private Image _spinngerImage;

        [UsedImplicitly]
        [SerializeField]
        private ScrollRect _leaderboardScroller;

        [UsedImplicitly]
        [SerializeField]
        private Image _localPlayerBottomTop3Image;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _localPlayerBottomImageTop3GO;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _localPlayerBottomImageNotTop3GO;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _localPlayerBottomImageTop3Label;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _localPlayerBottomImageNotTop3Label;

        [UsedImplicitly]
        [SerializeField]
        private Sprite[] _localPlayerBottomPlacementSprites;
        
        private readonly float _fadeDuration = 0.4f;
        private ILeaderboardManager _manager;
        private LeaderboardGroup _currentGroup;
        private ValdaroScreenManager _screenManager;
        private IGameManager _gameManager;
        
        protected override void Initialize()
        {
            base.Initialize();

            _manager = this.GetLeaderboardManager();
            _gameManager = this.GetGameManager();
            _screenManager = this.GetScreenManager();

            _connectToGameServicesButton.SafeAddListenerWithTap(() =>
            {
                _screenManager.ShowValdaroLoader();
                
                if(NPBinding.GameServices.IsAvailable())
                {
                    _manager.GlobalLeaderboard.Init(success =>
                    {
                        _logger.LogInfo("init was: " + success);
                        if (success)
                        {
                            if(NPBinding.GameServices.LocalUser.IsAuthenticated)
                            {
                                _manager.GlobalLeaderboard.PostScore(_gameManager.UserStats.HighestScore, FirstPostDone);
                            }
                            else
                            {
                                _logger.LogInfo("local user wasnt authenticated when succes was true");
                                ShowFailPopup();
                            }
                        }
                        else
                        {
                            _logger.LogInfo("init was not succesful");
                            ShowFailPopup();
                        }
                        
                    });
                }
                else
                {
                    _logger.LogInfo("game services not available");
                    ShowFailPopup();
                }
                
            });
        }

        private void FirstPostDone(bool postSuccess)
        {
            _logger.LogInfo("post was: " + postSuccess);
            if (postSuccess)
            {
                _screenManager.HideValdaroLoader();
                _notConnectedToGameCenterGO.SetActive(false);
                LoadGroup(LeaderboardGroup.Global, true);    
            }
            else
            {
                ShowFailPopup();
            }
        }

        public override void Show(IPanelSubmitResult previousPanelResult , IGUITheme theme , bool isBackNav = false)
        {
            base.Show(previousPanelResult,theme,isBackNav);
            
            _myPlayerItem.gameObject.SetActive(false);
            _topPlayerItem.gameObject.SetActive(false);
            
            _infoLabel.text = string.Empty;
            _spinngerImage.SetAlpha(0);


            var isAvailable = _manager.GlobalLeaderboard.IsAvailable && NPBinding.GameServices.LocalUser.IsAuthenticated || Application.isEditor;
                
            _notConnectedToGameCenterGO.SetActive(!isAvailable);
 
            if (_manager.GlobalLeaderboard.AutFailedOnIOS)
            {
                AutFailedOnIOS();
            }
            
            _highScoresPanelGO.SetActive(isAvailable);
            
            if (isAvailable || Application.isEditor)
            {
                LoadGroup(LeaderboardGroup.Global, true);
            }
        }
        
        private void ShowFailPopup()
        {
            _screenManager.HideValdaroLoader();
            var popup = _screenManager.ShowPopup<GenericPopup>();
            popup.Init(ScriptLocalization.Popups.AdsFailedHead, ScriptLocalization.Leaderboards.NoConnection, null, ScriptLocalization.Popups.IAPSuccessButton);
        }
        
        private void LoadGroup(LeaderboardGroup group , bool useFade)
        {
            ShowInfo(ScriptLocalization.Leaderboards.LoadingScores);
            _spinngerImage.DOFade(1 , _fadeDuration);
            _highScoresPanelGO.SetActive(true);
            float duration = useFade ? _fadeDuration : 0f;
            _localPlayerBottomImageNotTop3GO.SetActive(false);
            _localPlayerBottomImageTop3GO.SetActive(false);
            _scrollGroup.DOFade(0f, duration);
#if UNITY_ANDROID
            int numberOfEntriesToGet = _numberOfEntriesAndroid;
#else
            int numberOfEntriesToGet = _numberOfEntriesIOS;
#endif
            _manager.GetLeaderboard(group, numberOfEntriesToGet, (success, entries, localEntry, error) =>
            {
                if (!success)
                {
                    ShowInfo(ScriptLocalization.Leaderboards.NoConnection);
                    _spinngerImage.DOFade(0, 0.2f);
                    this.HandleError(Errors.FailedToLoadHighscore);
                    return;
                }

                var entriesArray = entries.ToArray();
                _logger.LogInfo("entriesArray in panel  = " + entriesArray.Length);
                if (entriesArray.Length == 0)
                {
                    SetupEmptyPanel();
                    return;
                }
                
                _logger.LogInfo("local user found, name is = " + localEntry.Name);

                _leaderboardScroller.enabled = entriesArray.Length > 10;
                
                _topPlayerItem.SetupItem(entriesArray.FirstOrDefault());
                _myPlayerItem.SetupItem(localEntry);
                
                var placementText = localEntry.Placement == 0 ? "-" : localEntry.Placement.ToString();
                
                _localPlayerBottomImageTop3Label.text = placementText;
                _localPlayerBottomImageNotTop3Label.text = placementText;

                if (localEntry.Placement < 4 && localEntry.Placement > 0)
                {
                    _localPlayerBottomTop3Image.sprite = _localPlayerBottomPlacementSprites.Length > localEntry.Placement
                        ? _localPlayerBottomPlacementSprites[localEntry.Placement]
                        : _localPlayerBottomPlacementSprites[0];

                    _localPlayerBottomImageTop3GO.SetActive(true);
                }
                else if (localEntry.Placement < 0)
                {
                    var popup = _screenManager.ShowPopup<GenericPopup>();
                    popup.Init(ScriptLocalization.Leaderboards.PrivateProfileHeader,
                        ScriptLocalization.Leaderboards.PrivateProfileText, null,
                        ScriptLocalization.Popups.IAPSuccessButton);
                }
                else
                {
                    _localPlayerBottomImageNotTop3GO.SetActive(true);
                }
                
                _myPlayerItem.gameObject.SetActive(true);
                _topPlayerItem.gameObject.SetActive(true);

                if (entriesArray.Length == 1 && localEntry.Placement >= 0)
                {
                    SetupEmptyPanel(true);
                    return;
                }

                var setupItems = entriesArray.Skip(1).ToArray();

                CreateItems(setupItems);
                UpdateItems(setupItems);
                
                _infoLabel.DOFade(0f, duration);
                _leaderboardScroller.verticalNormalizedPosition = 0f;
                _spinngerImage.DOFade(0, _fadeDuration);
                _scrollGroup.DOFade(1f, duration);
            });
        }

        private void ShowInfo(string message)
        {
            _infoLabel.CrossFadeTo(message, 0.12f);
        }
        
        private void AutFailedOnIOS()
        {
            _notConnectedToGameCenterGO.SetActive(false);
            ShowInfo(ScriptLocalization.Leaderboards.AutFailedIOS);
        }

        private void SetupEmptyPanel( bool singleScoreOnly = false)
        {
            _spinngerImage.DOFade(0, _fadeDuration);
            ShowInfo(singleScoreOnly ? ScriptLocalization.Leaderboards.SingleScore : ScriptLocalization.Leaderboards.NoScoresYet);
        }

        public override void PrepareForPrefabSave()
        {
            base.PrepareForPrefabSave();
            _highScoresPanelGO.SetActive(false);
        }
    }
}
