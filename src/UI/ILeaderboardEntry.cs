/*
 * Read-only contract for one leaderboard row: name, profile sprite, placement, score and a
 * local-player flag.
 */
using UnityEngine;
namespace Valdaro.UI
{
    public interface ILeaderboardEntry
    {
        string Name { get; }
        Sprite Profile { get; }
        int Placement { get; }
        bool IsLocalPlayer { get; }
        int Score { get; }
    }
}
