// Stand-in for Unity Ads (UnityEngine.Advertisements): an ad service that is ready once
// initialized; a shown ad reports its result to the caller on the next frame, Finished unless a
// test sets NextResult to Skipped or Failed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>How the player leaves the next ads (a test may set Skipped or Failed).</summary>
        public static ShowResult NextResult = ShowResult.Finished;

        /// <summary>The placements of the ads shown so far (test reading).</summary>
        public static readonly List<string> Shown = new List<string>();

        public static bool isSupported => Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = isSupported && !string.IsNullOrEmpty(gameId);
        }

        public static bool IsReady(string placementId)
        {
            return isInitialized;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            ShowResult result = isInitialized ? NextResult : ShowResult.Failed;
            if (result != ShowResult.Failed)
            {
                Shown.Add(placementId);
            }

            Action report = null;
            report = () =>
            {
                PlayerLoop.Ticking -= report;
                options?.resultCallback?.Invoke(result);
            };
            PlayerLoop.Ticking += report;
        }
    }
}
