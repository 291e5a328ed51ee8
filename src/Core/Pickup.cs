/*
 * Serialized definition of one pickup kind: how it spawns and expires, what it grants when
 * collected, and which prefab, collect effect and trail show it. It supports IUpdateable by
 * copying some reward values from another pickup and by making a shallow copy of itself. Id and
 * GroupId have no setters, so they come only from serialized data.
 */
using Fox.Helpers;
using Fox.Services;
using JetBrains.Annotations;
using Valdaro.Services;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Core
{
	[System.Serializable]
	public class Pickup : IUpdateable<Pickup>, IPickup
	{
		#region Data

		[UsedImplicitly, SerializeField]
		private string _id;
		[UsedImplicitly,SerializeField]
		private string _groupId;
		[UsedImplicitly, SerializeField]
		private int _expiryInSeconds;
		[UsedImplicitly, SerializeField]
		private IntRange _spawnFrequency;
		[UsedImplicitly, SerializeField]
		private int _maxPickupCount;
		[UsedImplicitly, SerializeField]
		private int _coins;
		[UsedImplicitly, SerializeField]
		private int _lives;
		[UsedImplicitly, SerializeField]
		private int _thrustSeconds;

		[UsedImplicitly, SerializeField]
		private int _speedChangePercentage;

		/// <summary>
		/// Ten is only the starting value for a new instance; serialized data replaces it.
		/// </summary>
		[UsedImplicitly, SerializeField]
		private float _speedChangeDuration = 10;

		[UsedImplicitly, SerializeField]
		private int _extraSeconds;

		[UsedImplicitly, SerializeField]
		private bool _colorSwap;

		[UsedImplicitly,SerializeField]
		private GameObject _prefab;

		[UsedImplicitly,SerializeField]
		private GameObject _collectEffectPrefab;

		[UsedImplicitly,SerializeField]
		private Trail _trail;

		#endregion

		#region Properties
		public int ExtraSeconds
		{
			get
			{
				return _extraSeconds;
			}
			set
			{
				_extraSeconds = value;
			}
		}

		public bool ColorSwap
		{
			get
			{
				return _colorSwap;
			}
			set
			{
				_colorSwap = value;
			}
		}

		

		public float SpeedChangeDuration
		{
			get
			{
				return _speedChangeDuration;
			}
			set
			{
				_speedChangeDuration = value;
			}
		}

		public int MaxPickupCount
		{
			get
			{
				return _maxPickupCount;
			}
			set
			{
				_maxPickupCount = value;
			}
		}

		public IntRange SpawnFrequency
		{
			get
			{
				return _spawnFrequency;
			}
			set
			{
				_spawnFrequency = value;
			}
		}

		public int Coins
		{
			get
			{
				return _coins;
			}
			set
			{
				_coins = value;
			}
		}

		public int Lives
		{
			get
			{
				return _lives;
			}
			set
			{
				_lives = value;
			}
		}

		public int ThrustSeconds
		{
			get
			{
				return _thrustSeconds;
			}
			set
			{
				_thrustSeconds = value;
			}
		}

		public int SpeedChangePercentage
		{
			get
			{
				return _speedChangePercentage;
			}
			set
			{
				_speedChangePercentage = value;
			}
		}

		public bool HasSpawnCap
		{
			get
			{
				// Zero or negative means no cap: MaxPickupCount 3 gives true, and 0 gives false.
				return MaxPickupCount > 0;
			}
		}

		public int ExpiryInSeconds
		{
			get
			{
				return _expiryInSeconds;
			}
			set
			{
				_expiryInSeconds = value;
			}
		}

		public GameObject Prefab
		{
			get
			{
				return _prefab;
			}
			set
			{
				_prefab = value;
			}
		}

		public GameObject CollectEffectPrefab
		{
			get
			{
				return _collectEffectPrefab;
			}
			set
			{
				_collectEffectPrefab = value;
			}
		}

		public Trail Trail
		{
			get
			{
				return _trail;
			}
			set
			{
				_trail = value;
			}
		}

		public string Id
		{
			get
			{
				return _id;
			}
		}

		public string GroupId
		{
			get
			{
				return _groupId;
			}
		}

		#endregion

		public override string ToString()
		{
			return Id;
		}

		/// <summary>
		/// Copies only coins, lives, thrust seconds and speed change percentage; ExtraSeconds,
		/// ColorSwap, SpeedChangeDuration, spawn settings and visuals keep this pickup's own
		/// values.
		/// </summary>
		public void ReadValues(Pickup source)
		{
			Coins = source.Coins;
			Lives = source.Lives;
			ThrustSeconds = source.ThrustSeconds;
			SpeedChangePercentage = source.SpeedChangePercentage;
		}

		/// <summary>
		/// Shallow copy: reference fields such as the prefabs and trail point at the same objects
		/// as the source.
		/// </summary>
		public Pickup Clone()
		{
			return (Pickup) MemberwiseClone();
		}
	}
}
