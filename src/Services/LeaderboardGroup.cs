/*
 * Scope passed to ILeaderboardManager.GetLeaderboard; Global is 0, the default.
 */
using Valdaro.UI;
using UnityEngine;

namespace Valdaro.Services
{
    public enum LeaderboardGroup
    {
        Global,
        Friends
    }
}
