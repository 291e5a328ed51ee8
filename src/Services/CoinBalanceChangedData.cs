/*
 * Captures one coin balance change as a JSON-serializable record of the signed change, the balance
 * after it, the reason and a UTC timestamp taken when the record is built.
 */
#region

using System;
using Newtonsoft.Json;

#endregion

namespace Valdaro.Services
{
    [Serializable]
    public class CoinBalanceChangedData
    {
        [JsonProperty] public int BalanceChange { get; private set; }

        [JsonProperty] public DateTime TimeStamp { get; private set; }

        [JsonProperty] public BalanceChangeReason Reason { get; private set; }
        /// <summary>
        /// Derived from the stored values, never serialized; for example, a change of -30 with a
        /// new balance of 70 gives an old balance of 100.
        /// </summary>
        [JsonIgnore] public int OldBalance => NewBalance - BalanceChange;
        [JsonProperty] public int NewBalance { get; private set; }

        public CoinBalanceChangedData(int change, int newBalance, BalanceChangeReason reason)
        {
            NewBalance     = newBalance;
            Reason         = reason;
            TimeStamp      = DateTime.UtcNow;
            BalanceChange  = change;
        }
    }
}
