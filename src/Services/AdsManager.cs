/*
 * Shows Unity Ads video placements and returns each result to the caller's callback, together with
 * the stage session it was requested for. Start initializes the ads SDK only where it is
 * supported. ShowAd picks the rewarded or plain placement and fails at once through the callback
 * when that placement is not ready. Otherwise it stores the callback and the session in fields
 * that HandleShowResult reads and clears when the ad ends. A second ShowAd before the first ends
 * replaces the stored pair.
 */
using System;
using Fox.Extensions;
using Valdaro.Gameplay;
using UnityEngine;
using UnityEngine.Advertisements;
using Debug = UnityEngine.Debug;

namespace Valdaro.Services
{
    public class AdsManager : Fox.Singleton<AdsManager>, IAdsManager
    {
        private Action<IStageSession, ShowResult> _resultCallback;
        private IStageSession _relatedSession;
        
		private void Start ()
        {
            if (Advertisement.isSupported)
            {
                string gameId = "UNITY_ADS_GAME_ID";
                Advertisement.Initialize(gameId, /*testMode:*/ false);
            }
        }

        public void ShowAd(IStageSession session, Action<IStageSession, ShowResult> callback, bool isRewardedVideo = true)
        {
            string placementId = string.Empty;

            if (isRewardedVideo)
            {
                placementId = "rewardedVideo";
            }
            else
            {
                placementId = "video";
            }

            // When the placement is not ready, the caller gets Failed at once and nothing is
            // stored, so HandleShowResult takes no part in this request.
            if (Advertisement.IsReady(placementId) == false)
            {
                Debug.LogWarning("Error showing Ad: Advertisement.IsReady(" + placementId + ") is false.");
                
                callback.SafeInvoke(session, ShowResult.Failed);
                return;
            }
            
            _resultCallback = callback;
            _relatedSession = session;
            
            // Ad Options
            var options = new ShowOptions();
            options.resultCallback = HandleShowResult;

            // Show the ad:
            Advertisement.Show(placementId, options); 
        }
        
        private void HandleShowResult (ShowResult result)
        {
            if (result == ShowResult.Failed)
            {
                Debug.LogWarning("Error showing Ad: ShowResult is 'Failed'.");
            }
            
            _resultCallback.SafeInvoke(_relatedSession, result);
            
            // Both fields are cleared after the invoke, so a stored callback is not fired for a
            // later result.
            _relatedSession = null;
            _resultCallback = null;
        }
    }
}
