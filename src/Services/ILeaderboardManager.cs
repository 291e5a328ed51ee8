/*
 * GetLeaderboard answers through a callback with a bool, the entries, one separate entry and a
 * string.
 */
using Valdaro.UI;

namespace Valdaro.Services
{
    public interface ILeaderboardManager
    {
        ILeaderboardEntry LocalPlayerEntry { get; }
        ILeaderboardService GlobalLeaderboard { get; }

        void GetLeaderboard(LeaderboardGroup group, int numberOfEntries, System.Action<bool, ILeaderboardEntry[], ILeaderboardEntry, string> callback);
    }
}
