/*
 * Holds a coin balance, serialized with JSON, and keeps the latest record of several kinds of
 * bonus grant. Save adds coins, builds a change record and, for four reasons, stores that record
 * in the matching bonus slot, so each slot keeps only its most recent grant. The HasGiven flags
 * read those slots, and the daily flag also compares the slot's UTC timestamp against a configured
 * hour gap. TryConsume deducts only when the balance would stay at zero or above and returns a
 * record either way.
 */
using System;
using Valdaro.Core;
using Newtonsoft.Json;

namespace Valdaro.Services
{
    [Serializable]
    public class CoinStore
    {
        [JsonProperty] public int Balance { get; private set; }

        [JsonProperty] public CoinBalanceChangedData LastDailyBonus { get; private set; }
        [JsonProperty] public CoinBalanceChangedData FacebookBonus { get; private set; }
        [JsonProperty] public CoinBalanceChangedData AdsBonus { get; private set; }
        [JsonProperty] public CoinBalanceChangedData FacebookLikeBonus { get; private set; }
        [JsonProperty] public CoinBalanceChangedData InstagramFollowBonus { get; private set; }

        /// <summary>
        /// False when no daily bonus was ever recorded; otherwise true only while fewer hours than
        /// HoursBetweenBonuses have passed, so with a gap of 24 a grant 23.5 hours ago gives true
        /// and one 24 hours ago gives false.
        /// </summary>
        [JsonIgnore] public bool HasGivenDailyBonus
        {
            get
            {
                if (LastDailyBonus == null) return false;
                var delta = DateTime.UtcNow - LastDailyBonus.TimeStamp;
                var hours = delta.TotalHours;
                return hours < ContentManager.GameConstants.HoursBetweenBonuses;
            }
        }

        [JsonIgnore] public bool HasGivenFacebookBonus => FacebookBonus != null;
        public bool HasGivenAdsBonus => AdsBonus != null;
        public bool HasGivenInstagramFollowBonus => InstagramFollowBonus != null;
        public bool HasGivenFacebookLikeBonus => FacebookLikeBonus != null;

        public CoinStore()
        {
        }

        public bool CanAffordCost(int cost)
        {
            // A cost equal to the balance is affordable: balance 50 and cost 50 leave 0, which
            // passes.
            return (Balance - cost) >= 0;
        }

        public bool TryConsume(int amount, out CoinBalanceChangedData change)
        {
            var couldBeConsumed = (Balance - amount) >= 0;

            if (couldBeConsumed)
            {
                Balance -= amount;
            }

            // On failure the balance is untouched and the record carries a change of 0 with the
            // current balance; on success it carries the negated amount, so a 20-coin purchase
            // from 50 records -20 and 30.
            change = new CoinBalanceChangedData(couldBeConsumed ? -amount : 0, Balance, BalanceChangeReason.Purchase);
            return couldBeConsumed;
        }

        public CoinBalanceChangedData Save(int amount, BalanceChangeReason reason)
        {
            Balance += amount;

            var change = new CoinBalanceChangedData(amount, Balance, reason);

            // Reasons without a case here only change the balance; each listed reason overwrites
            // its slot, replacing any earlier grant of that kind.
            switch (reason)
            {
                case BalanceChangeReason.FacebookConnection:
                    FacebookLikeBonus = change;
                    break;
                case BalanceChangeReason.InstagramConnection:
                    InstagramFollowBonus = change;
                    break;
                case BalanceChangeReason.DailyBonus:
                    LastDailyBonus = change;
                    break;
                case BalanceChangeReason.WatchedAd: 
                    AdsBonus = change;
                    break;
            }

            return change;
        }

        public CoinBalanceChangedData AddFacebookBonus(int amount)
        {
            return Save(amount, BalanceChangeReason.FacebookConnection);
        }

        public CoinBalanceChangedData AddDailyBonus(int amount)
        {
            return Save(amount, BalanceChangeReason.DailyBonus);
        }
    }
}
