/*
 * Keeps the player's coin balance in a CoinStore that is read from, or created at, a file path
 * given by the game manager. The store is written back after each change. Gains from pickups,
 * gifts, the daily bonus and direct additions, and spending through TryConsumeCost, all go through
 * the store. Each then raises BalanceChanged with the store's change data and saves. Start must
 * run before other members are used, because it fetches the game manager, sound and analytics
 * services, subscribes to the pickup and gift events and loads the store.
 */
using System;
using System.IO;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using UnityEngine;

namespace Valdaro.Services
{
    public class CoinManager : Fox.Singleton<CoinManager>, ICoinManager
    {
        private CoinStore _coinStore;
        private IGameManager _gameManager;
        private ISoundManager _soundManager;
        private AnalyticsManager _analyticsManager;

        /// <summary>
        /// Raised after each successful change, before the file is written.
        /// </summary>
        public event Action<CoinBalanceChangedData> BalanceChanged;

        public int CurrentBalance => _coinStore.Balance;
        public bool HasBonusToClaim => !_coinStore.HasGivenDailyBonus;
        public TimeSpan? TimeTillNextBonus
        {
            get
            {
                if (HasBonusToClaim)
                {
                    return null;
                }

                // The next bonus is the last bonus timestamp plus the configured hours, compared
                // with UtcNow. For example, 24 hours between bonuses and a bonus 6 hours ago leave
                // 18 hours.
                DateTime nextBonus = _coinStore.LastDailyBonus.TimeStamp.AddHours(ContentManager.GameConstants.HoursBetweenBonuses);
                return nextBonus - DateTime.UtcNow;
            }
        }

        public float? DailyBonusIntervalElapsed
        {
            get
            {
                var timeSpan = TimeTillNextBonus;
                if (timeSpan == null)
                {
                    return null;
                }
                // This is the fraction of the interval already past. With 24 hours between bonuses
                // and 18 left, the result is 1 - 18/24 = 0.25. It is null while a bonus can be
                // claimed.
                return 1 - (float) (timeSpan.Value.TotalHours / ContentManager.GameConstants.HoursBetweenBonuses);
            }
        }

        public string CurrencySymbol => "$";

        public bool HasClaimedAdsBonus => _coinStore.HasGivenAdsBonus;
        public bool HasClaimedInstagramFollowBonus => _coinStore.HasGivenInstagramFollowBonus;
        public bool HasClaimedFacebookLikeBonus => _coinStore.HasGivenFacebookLikeBonus;
        
        /// <summary>
        /// The path is resolved through the game manager on every access, so Start must have run
        /// first.
        /// </summary>
        private FileInfo CoinStoreFile => _gameManager.GetFilePath("ucs");

        [UsedImplicitly]
        private void Start()
        {
            _gameManager = this.GetGameManager();
            _gameManager.PickupConfirmed += PickupConfirmed;
            _gameManager.GiftClaimed += CoinGiftClaimed;

            _soundManager = this.GetSoundManager();
            _analyticsManager = this.GetAnalyticsManager();
            
            LoadOrCreateCoinStore();
        }

        private void CoinGiftClaimed(IGift gift, GiftPickupEventData pickupEventData)
        {
            // Gifts without coins, and gifts whose pickup also gave a lift, add no coins here.
            if (!gift.HasCoinAward || pickupEventData.DidReceiveAnyLift)
            {
                return;
            }

            // A doubled gift pays twice: a 30-coin gift stores 60.
            int amount = gift.AwardedCoins * (pickupEventData.WasDoubled ? 2 : 1);
            CoinBalanceChangedData data = _coinStore.Save(amount, BalanceChangeReason.CoinGift);
            
            BalanceChanged.SafeInvoke(data);
            
            SaveStore();
        }

        private void LoadOrCreateCoinStore()
        {
            // A true result from ReadDataOrDefault adds the starting balance, and AddBalance then
            // announces the change and saves.
            if (this.ReadDataOrDefault(CoinStoreFile, out _coinStore, _gameManager.UseReleaseSecurity))
            {
                AddBalance(ContentManager.GameConstants.StartValues.InitialCoinBalance, BalanceChangeReason.InitialCoins);
            }
        }

        private void FacebookConnectionConfirmed()
        {
            // The Facebook bonus is granted at most once per store.
            if (_coinStore.HasGivenFacebookBonus)
            {
                return;
            }

            CoinBalanceChangedData data = _coinStore.AddFacebookBonus(ContentManager.GameConstants.FacebookConnectionBonusCoins);
            
            BalanceChanged.SafeInvoke(data);

            SaveStore();
        }

        private void PickupConfirmed(IPickup pickup, IPickupEventData eventData)
        {
            if (pickup.Coins <= 0)
            {
                return;
            }
            
            // With a collect delay, the coins are stored only after the delay. coinCount holds the
            // amount read now, and that is what the delayed action uses.
            if (eventData.CollectDelay > 0)
            {
                int coinCount = pickup.Coins;
                StartCoroutine(MiscExtensions.DelayInvoke(() =>
                {
                    CoinBalanceChangedData data = _coinStore.Save(coinCount, BalanceChangeReason.CoinPickup);
                    BalanceChanged.SafeInvoke(data);
                    SaveStore();
                }, eventData.CollectDelay));
            }
            else
            {
                CoinBalanceChangedData data = _coinStore.Save(pickup.Coins, BalanceChangeReason.CoinPickup);
                BalanceChanged.SafeInvoke(data);
                SaveStore();
            }

            // Analytics is sent at once, even when the balance update waits. It needs an active
            // stage session with a current objective.
            Stage stage = _gameManager.StageSession.Stage;
            Objective objective = _gameManager.StageSession.CurrentObjective.Objective;
            
            _analyticsManager.ReportCoinPickup(pickup.Coins, stage, objective);
        }

        private void SaveStore()
        {
            this.WriteData(CoinStoreFile, _coinStore, _gameManager.UseReleaseSecurity);
        }

        public void ClaimDailyBonus(bool wasDoubled)
        {
            int bonus = ContentManager.GameConstants.DailyBonusCoins * (wasDoubled ? 2 : 1);

            CoinBalanceChangedData data = _coinStore.AddDailyBonus(bonus);

            // A bonus of exactly 1 plays the single-coin clip. Any other amount plays the count-up
            // clip followed by the end clip.
            if (bonus == 1)
            {
                _soundManager.PlayClip("CoinCountUpSingle");
            }
            else
            {
                _soundManager.PlayClip("CoinCountUp", 0F, 0.82F);
                _soundManager.PlayClip("CoinCountUpEnd", 0.82F);
            }
            
            BalanceChanged.SafeInvoke(data);
            SaveStore();
            
            // Reported as a coin gift with no stage, which analytics labels DailyGift.
            _analyticsManager.ReportCoinGiftClaim(bonus);
        }

        public bool CanAffordCost(int cost)
        {
            return _coinStore.CanAffordCost(cost);
        }

        public bool TryConsumeCost(int purchaseCost)
        {
            // When the consume fails, nothing is raised or saved and false is returned.
            if (!_coinStore.TryConsume(purchaseCost, out CoinBalanceChangedData data))
            {
                return false;
            }
            
            BalanceChanged.SafeInvoke(data);
            SaveStore();
            return true;
        }

        public void AddBalance(int receivedBalance, BalanceChangeReason reason)
        {
            CoinBalanceChangedData data = _coinStore.Save(receivedBalance, reason);
            
            BalanceChanged.SafeInvoke(data);
            SaveStore();
        }

        public void ClearBalance()
        {
            // Removes the saved file and reloads through LoadOrCreateCoinStore, so the new store
            // is whatever ReadDataOrDefault yields for a missing file.
            CoinStoreFile.Delete();
            
            LoadOrCreateCoinStore();
        }

        public CoinGroupSetup GetCoinsForGroup(CoinPurchaseGroup group)
        {
            // Purchase packs come straight from the game constants, not from the store.
            return ContentManager.GameConstants.GetCoinsForGroup(group);
        }
    }
}
