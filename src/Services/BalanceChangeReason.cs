/*
 * Reason passed to ICoinManager.AddBalance; Purchase is -1, so the default value 0 is Unknown.
 */
namespace Valdaro.Services
{
    public enum BalanceChangeReason
    {
        Purchase = -1,
        Unknown,
        FacebookConnection,
        CoinPickup,
        DailyBonus,
        DebugCoins,
        WatchedAd,
        InitialCoins,
        CoinGift,
        InstagramConnection
    }
}
