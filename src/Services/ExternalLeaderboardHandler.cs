/*
 * Connects one global leaderboard to the native game services plugin and adapts its scores to the
 * game's leaderboard entry interface. Start caches the service and runs Init only when a past
 * successful login was remembered in player prefs. Init authenticates unless already signed in or
 * running in the editor, and HandleConfirmedLogin then creates the leaderboard object and sets
 * that flag. FetchScores dereferences that object, so it needs a confirmed login first; it
 * configures and loads the leaderboard, then a coroutine waits briefly for the local user's score
 * before CreateEntries builds proxy entries for the callback. PostScore reports by global ID and
 * does not use the leaderboard object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.UI;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using VoxelBusters.NativePlugins;

namespace Valdaro.Services
{
    public class ExternalLeaderboardHandler : Singleton<ExternalLeaderboardHandler>,
        ILeaderboardService,
        ILogable
    {
        [SerializeField, UsedImplicitly] private LogHelper _logger = LogHelper.CreateDefaults("ExternalLeaderboard");

        private bool                             _isAvailable;
        private VoxelBusters.NativePlugins.Leaderboard  _leaderboard;
        private VoxelBusters.NativePlugins.GameServices _service;
        private bool _autFailedOnIOS;
        private ValdaroScreenManager _screenManager;

        private readonly Dictionary<string, Sprite> _profileImages = new Dictionary<string, Sprite>();
        /// <summary>
        /// Global ID used both to create the leaderboard object and to report scores.
        /// </summary>
        private const    string                     LeaderboardId  = "TOP_PLAYERS";
        /// <summary>
        /// Player prefs key recording a past successful login, so later launches call Init from
        /// Start.
        /// </summary>
        private const    string                     HasLoggedInToGameServicesKey = "HasLoggedInToGameServicesKey";
        
        #region Service

        /// <summary>
        /// Evaluated on each read rather than taken from the cached _isAvailable; stays false until
        /// a confirmed login has created the leaderboard.
        /// </summary>
        public bool IsAvailable => _service.IsAvailable()                                       &&
                                   _service.LocalUser                != null                 &&
                                   _service.LocalUser.IsAuthenticated                        &&
                                   _leaderboard != null;

        public bool AutFailedOnIOS => _autFailedOnIOS;

        [UsedImplicitly]
        private void Start()
        {
            _service    = NPBinding.GameServices;
            _screenManager = this.GetScreenManager();

            _isAvailable = _service.IsAvailable();
            var isLocalUserAuthenticated = _service.LocalUser.IsAuthenticated;
            var loginPrefRegistered = GetPlayerPrefsBool(HasLoggedInToGameServicesKey);

            _logger.LogInfo("Game services available: {0} Is authenticated: {1}",
                _isAvailable,
                isLocalUserAuthenticated
            );
            
            // Without the remembered flag nothing authenticates here, and a caller must invoke
            // Init itself.
            if (loginPrefRegistered)
            {
                Init();
            }
        }

        /// <summary>
        /// In the editor, login counts as confirmed even without authentication, and the callback
        /// then gets true at once and synchronously; otherwise the result comes from the plugin's
        /// authenticate callback.
        /// </summary>
        public void Init(Action<bool> callback = null)
        {
            var authenticated = _service.LocalUser.IsAuthenticated;
            if (authenticated || Application.isEditor)
            {
                _logger.LogInfo("User already authenticated, proceeding");
                HandleConfirmedLogin();
                callback.SafeInvoke(true);
                return;
            }
            
            _service.LocalUser.Authenticate((bool success, string error) =>
            {
                _logger.LogInfo($"User Authenticate was {success}");

                if (success)
                {
                    _logger.LogInfo("User authenticated successfully");
                    HandleConfirmedLogin();
                }
                else
                {
                    _logger.LogInfo("User Authenticate had an error");
                }

                // Both outcomes reach the caller 0.1 seconds after the authenticate result, not
                // immediately.
                this.Delay(0.1f, () =>
                {
                    callback.SafeInvoke(success);
                });
            });
        }

        private void HandleConfirmedLogin()
        {
            // Each confirmed login creates a new leaderboard object, replacing the one FetchScores
            // would otherwise configure.
            _leaderboard = _service.CreateLeaderboardWithGlobalID(LeaderboardId);
            _logger.LogError($"leaderboard is now: {_leaderboard.Identifier}");
            
            // Stored so the next Start signs in automatically through Init.
            SetPlayerPrefsBool(HasLoggedInToGameServicesKey, true);
            _logger.LogInfo(
                "Game center sign-In successful, local user name : " + NPBinding.GameServices.LocalUser.Name);
        }

        /// <summary>
        /// Raw scores become proxy entries, giving an empty array when none were loaded. The local
        /// entry comes from the plugin's local score when there is one; otherwise it is built from
        /// the local user's name and identifier, with placement 0 and the highest score from the
        /// stored user stats. The callback always reports success from here.
        /// </summary>
        private void CreateEntries(Score[] scoresRaw, Score localScore, 
            Action<bool, ILeaderboardEntry[], ILeaderboardEntry, string> callback)
        {
            var entries = Array.Empty<ILeaderboardEntry>();
            if (scoresRaw != null)
            {
                entries = scoresRaw.Select(s => new LeadeboardProxyEntry
                {
                    Placement = s.Rank, 
                    Name = s.User.Name, 
                    Id = s.User.Identifier
                }.SetScoreFromRaw(
                    (int) s.Value
                )).ToArray();
            }

            var localEntry = new LeadeboardProxyEntry();
            if (localScore != null)
            {
                _logger.LogInfo($"Local score was {localScore.Value}");
                localEntry = new LeadeboardProxyEntry
                {
                    Placement = localScore.Rank,
                    Name = localScore.User.Name,
                    Id = localScore.User.Identifier
                }.SetScoreFromRaw((int) localScore.Value);
            }
            else
            {
                _logger.LogError("Local score was null");
                localEntry = new LeadeboardProxyEntry{
                    Placement = 0,
                    Name = NPBinding.GameServices.LocalUser.Name,
                    Id = NPBinding.GameServices.LocalUser.Identifier
                }.SetScoreFromRaw(
                    GameManager.Instance.UserStats.HighestScore
                );
            }

            callback.SafeInvoke(true, entries, localEntry, null);
        }

        public void FetchScores(int numberOfEntries, TimeScope scope,
            Action<bool, ILeaderboardEntry[], ILeaderboardEntry, string> callback)
        {
            _logger.LogInfo($"Trying fetch scores, leaderboard is now: {_leaderboard}");
            // Settings are overwritten on every call: the time scope is mapped through
            // ToLeaderboardTimeScope, which throws for scopes it does not map, then the result
            // count and a global user scope are set.
            _leaderboard.TimeScope = scope.ToLeaderboardTimeScope();
            _leaderboard.MaxResults = numberOfEntries;
            _leaderboard.UserScope = eLeaderboardUserScope.GLOBAL;
            _leaderboard.LoadTopScores(
                (scores, score, loadError) =>
                {
                    // When the error string has a value, the callback gets failure with null
                    // entries and the error, and no coroutine starts; null scores alone do not
                    // stop the fetch.
                    if (loadError.HasValue())
                    {
                        _logger.LogError("Failed to load scores: " + loadError);
                        callback.SafeInvoke(false, null, null, loadError);
                        return;
                    }

                    if (scores != null)
                    {
                        _logger.LogInfo("Loaded leaderboard scores: " + scores.Length);
                    }
                    else
                    {
                        _logger.LogInfo("Scores was null when loading leaderboard");
                    }

                    if (score != null)
                    {
                        _logger.LogInfo("Local users score {0} Rank: {1}", score.Value, score.Rank);
                    }
                    else
                    {
                        _logger.LogInfo("Local score was null when loading leaderboard");
                    }

                    // The local score from this callback is only logged here; the coroutine reads
                    // the leaderboard's own LocalUserScore instead.
                    StartCoroutine(LoadTopScoresAsync(scores, score, callback));
                }
            );
        }

        /// <summary>
        /// Polls once per frame until the leaderboard's local score appears or more than 2 seconds
        /// of frame time pass, which is roughly 120 frames at 60 fps. If it never appears,
        /// CreateEntries falls back to building the local entry from stored stats.
        /// </summary>
        private IEnumerator LoadTopScoresAsync(Score[] scores, Score localUserScore, 
            Action<bool, ILeaderboardEntry[], ILeaderboardEntry, string> callback)
        {
            var timer = 0f;
            while (_leaderboard.LocalUserScore == null)
            {
                if (timer > 2f)
                {
                    break;
                }
                
                timer += Time.deltaTime;
                yield return null;
            }
            
            CreateEntries(scores, _leaderboard.LocalUserScore, callback);
        }

        /// <summary>
        /// The callback receives the plugin's success flag for the report; errors are only logged.
        /// </summary>
        public void PostScore(int score, Action<bool> callback)
        {
            _service.ReportScoreWithGlobalID(
                LeaderboardId, 
                score,
                (success, error) =>
                {
                    if (success)
                    {
                        _logger.LogInfo("Successfully posted a leaderboard entry");
                    }
                    else
                    {
                        _logger.LogError("Failed to post score to external leaderboard: " + error);
                    }

                    callback.SafeInvoke(success);
                }
            );
        }
        #endregion

        /// <summary>
        /// Yields exactly one container, taken from this handler's logger.
        /// </summary>
        public IEnumerable<ILogContainer> FetchLogContainers(bool autoConfiguredOnly)
        {
            yield return _logger.GetContainerAndClear();
        }
    }

    public static class LeaderboardExtensions
    {
        /// <summary>
        /// Maps the three handled scopes to the plugin's enum; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static eLeaderboardTimeScope ToLeaderboardTimeScope(this TimeScope scope)
        {
            switch (scope)
            {
                case TimeScope.AllTime: return eLeaderboardTimeScope.ALL_TIME;
                case TimeScope.Today: return eLeaderboardTimeScope.TODAY;
                case TimeScope.Week: return eLeaderboardTimeScope.WEEK;
                default: throw new ArgumentOutOfRangeException(nameof(scope), scope, null);
            }
        }
    }
}
