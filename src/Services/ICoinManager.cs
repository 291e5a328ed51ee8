/*
 * Contract for the coin balance: TryConsumeCost returns a bool, CanAffordCost tests a cost,
 * AddBalance records a BalanceChangeReason, and BalanceChanged publishes CoinBalanceChangedData.
 * Bonus timing uses nullable values, so TimeTillNextBonus and DailyBonusIntervalElapsed need a
 * null check.
 */
using Valdaro.Core;
using System;

namespace Valdaro.Services
{
    public interface ICoinManager
    {
        int CurrentBalance { get; }
        bool HasBonusToClaim { get; }
        TimeSpan? TimeTillNextBonus { get; }
        float? DailyBonusIntervalElapsed { get; }
        string CurrencySymbol { get; }
        bool HasClaimedAdsBonus { get; }
        bool HasClaimedInstagramFollowBonus { get; }
        bool HasClaimedFacebookLikeBonus { get; }

        event Action<CoinBalanceChangedData> BalanceChanged;

        bool TryConsumeCost(int purchaseCost);
        bool CanAffordCost(int cost);
        void AddBalance(int receivedBalance, BalanceChangeReason reason);
        void ClearBalance();
        void ClaimDailyBonus(bool wasDoubled);
        CoinGroupSetup GetCoinsForGroup(CoinPurchaseGroup group);
    }
}
