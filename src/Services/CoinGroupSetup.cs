using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Services
{
    /// <summary>
    /// Coins given for one coin store offer, and the store product that sells it (empty for
    /// offers not paid with money).
    /// </summary>
    [Serializable]
    public class CoinGroupSetup
    {
        [UsedImplicitly, SerializeField]
        private CoinPurchaseGroup _group;
        [UsedImplicitly, SerializeField]
        private int _coins;
        [UsedImplicitly, SerializeField]
        private string _storeId;

        public CoinPurchaseGroup Group => _group;
        public int Coins => _coins;
        public string StoreId => _storeId;
    }
}
