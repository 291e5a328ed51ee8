/*
 * Sizes take 0 to 3; FacebookConnect restarts at 10, so the members after it are 11 to 14.
 */
namespace Valdaro.Services
{
    public enum CoinPurchaseGroup
    {
        Small, Medium, Large, ExtraLarge, FacebookConnect = 10, FacebookShare, WatchAd, FacebookLike, InstagramFollow
    }
}
