/*
 * Leaderboard backend contract: Init and PostScore answer with a bool callback, and FetchScores
 * takes a Unity TimeScope and the same four-part callback as ILeaderboardManager.
 */
using Valdaro.UI;
using UnityEngine.SocialPlatforms;

namespace Valdaro.Services
{
    public interface ILeaderboardService
    {
        bool IsAvailable { get; }
        bool AutFailedOnIOS { get; }

        void FetchScores(int numberOfEntries,  TimeScope scope, System.Action<bool, ILeaderboardEntry[], ILeaderboardEntry, string> callback);
        void PostScore(int score, System.Action<bool> callback);
        void Init(System.Action<bool> callback);
    }
}
