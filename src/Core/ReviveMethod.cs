/*
 * Revive options used by IReviveData and IGameManager.TryRevive; WatchedAd is 0 and so the
 * default.
 */
namespace Valdaro.Core
{
    public enum ReviveMethod
    {
        WatchedAd, UseCoins
    }
}
