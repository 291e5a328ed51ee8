/*
 * Serialized limits on when and where pickups spawn: minimum time between them, minimum distances
 * to the lift and to each other, an allowed spawn area range, and a minimum of remaining seconds
 * for a time spawn.
 */
using Fox.Helpers;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
	[System.Serializable]
	public class PickupConstants
	{
		#region Data
		/// <summary>
		/// This field has no initializer, so a new instance starts at 0; only this field and
		/// MinDistanceToLift have setters.
		/// </summary>
		[UsedImplicitly,SerializeField]
		private int _minTimeBetweenPickups;

		[UsedImplicitly,SerializeField]
		private float _minDistanceToLift = 3;

		[UsedImplicitly,SerializeField]
		private float _minDistanceBetweenPickups = 3;

		[UsedImplicitly,SerializeField]
		private FloatRange _spawnAreaLimits = new FloatRange(0.1f, 0.85f);

		[UsedImplicitly,SerializeField]
		private int _minSecondsRemainingForTimeSpawn = 10;
		#endregion

		#region Properties
		public float MinDistanceBetweenPickups
		{
			get
			{
				return _minDistanceBetweenPickups;
			}
		}

		public FloatRange SpawnAreaLimits
		{
			get
			{
				return _spawnAreaLimits;
			}
		}

		public int MinTimeBetweenPickups
		{
			get
			{
				return _minTimeBetweenPickups;
			}
			set
			{
				_minTimeBetweenPickups = value;
			}
		}

		public float MinDistanceToLift
		{
			get
			{
				return _minDistanceToLift;
			}
			set
			{
				_minDistanceToLift = value;
			}
		}

		public int MinSecondsRemainingForTimeSpawn
		{
			get
			{
				return _minSecondsRemainingForTimeSpawn;
			}
		}
		#endregion
	}
}
