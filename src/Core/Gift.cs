using System.Collections.Generic;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Core
{
	/// <summary>
	/// A gift from the gift library: the coins and lifts it awards and the prefab shown when it is
	/// revealed. Clone is shallow, so the lift id list is shared.
	/// </summary>
	[System.Serializable]
	public class Gift : IGift, IUpdateable<Gift>
	{
		[UsedImplicitly, SerializeField]
		private string _id;
		[UsedImplicitly, SerializeField]
		private int _expiryInSeconds;
		[UsedImplicitly, SerializeField]
		private int _awardedCoins;
		[UsedImplicitly, SerializeField, LiftId]
		private List<string> _awardedLiftIds;
		[UsedImplicitly, SerializeField]
		private bool _setAsCurrentLift;
		[UsedImplicitly, SerializeField]
		private GameObject _prefab;
		[UsedImplicitly, SerializeField]
		private GameObject _collectEffectPrefab;
		[UsedImplicitly, SerializeField]
		private Trail _trail;

		public string Id => _id;

		public int ExpiryInSeconds => _expiryInSeconds;

		public int AwardedCoins => _awardedCoins;

		public bool HasCoinAward => _awardedCoins > 0;

		public IList<string> AwardedLiftIds => _awardedLiftIds;

		public bool HasLiftAward => _awardedLiftIds != null && _awardedLiftIds.Count > 0;

		public bool SetAsCurrentLift => _setAsCurrentLift;

		public GameObject Prefab
		{
			get => _prefab;
			set => _prefab = value;
		}

		public GameObject CollectEffectPrefab => _collectEffectPrefab;

		public Trail Trail => _trail;

		public override string ToString()
		{
			return Id;
		}

		/// <summary>
		/// Copies the awards; the id and the art keep this instance's values.
		/// </summary>
		public void ReadValues(Gift source)
		{
			_awardedCoins = source.AwardedCoins;
			_awardedLiftIds = source._awardedLiftIds;
			_setAsCurrentLift = source.SetAsCurrentLift;
		}

		public Gift Clone()
		{
			return (Gift) MemberwiseClone();
		}
	}
}
