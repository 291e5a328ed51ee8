using System;
using System.Collections.Generic;
using System.Linq;
using Fox.Extensions;
using Valdaro.Gameplay;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Valdaro.Core
{
	/// <summary>
	/// Level objective data, authored in Unity and generated at runtime. Fields marked StaticData
	/// are the per-level presentation settings that ReadVisualData copies over from another
	/// instance.
	/// </summary>
	[Serializable]
	public class Objective
	{
		[JetBrains.Annotations.UsedImplicitly] 
		[SerializeField] private string _id;
		[SerializeField] private ObjectiveRequirementMode _generationMode;

		[Header("Requirements used in static generation mode")] 
		[JetBrains.Annotations.UsedImplicitly] 
		[SerializeField]
		[FormerlySerializedAs("_passengers")] 
		private List<ObjectiveItem> _requirements;
		
		[Header("Requirements spec in generated generation mode")] 
		[JetBrains.Annotations.UsedImplicitly] 
		[SerializeField] private int _unitsToDeliver;
		/// <summary>
		/// FormerlySerializedAs keeps assets saved under the older field name loading into this
		/// field.
		/// </summary>
		[FormerlySerializedAs("_numberOfLevels")] 
		[JetBrains.Annotations.UsedImplicitly] 
		[SerializeField] private int _numberOfFloors;
		[Header("Range for spawn interval")]
		[SerializeField] private float _passengerIntervalMin = 2;
		[SerializeField] private float _passengerIntervalMax = 4;
		[JetBrains.Annotations.UsedImplicitly] 
		[SerializeField] private int _maximumDeathCount;
		/// <summary>
		/// A value of zero or below means no time limit; see HasTimeLimit.
		/// </summary>
		[JetBrains.Annotations.UsedImplicitly] 
		[SerializeField] private int _maxTime = 0;
		[SerializeField] private int _levelNumber;

		[Header("Camera related settings")]
		[SerializeField] [StaticData] private float _cameraSizeOffset;
		[SerializeField] [StaticData] private float _cameraOffset;
		[SerializeField] [StaticData] private float _spawnPointOffset;
		[SerializeField] [StaticData] private float _baseLevelOffset;
		[SerializeField] [StaticData] private float _fixedTransitionMovement;
		[SerializeField] [StaticData] private float _lowerLiftLimitOffset;
		[SerializeField] [StaticData] private float _upperLiftLimitOffset;
		[SerializeField] [StaticData] private float _liftMovementDelay;
		[SerializeField] [StaticData] private bool _usePatience = true;
		[SerializeField] [StaticData] private bool _playerCanFail = true;
		[SerializeField] [StaticData] private bool _showSteeringButtons = true;
		[SerializeField] [StaticData] private bool _showPauseButton = true;
		[SerializeField] [StaticData] private bool _showSlappyAd = false;
		[Header("Factor used to modify the passenger patience values in one place")]
		[SerializeField] [StaticData] private float _patienceFactor  = 1;
		[SerializeField] [StaticData] private bool _useCameraZoom = true;

		[SerializeField] private List<PassengerSetup> _testPassengerSetups;
		[SerializeField] private List<PassengerSetup> _testPassengerSetupsRecentlyUnlocked;
		private string _testGeneratedItems;

		public int MaxTime
		{
			get => _maxTime;
			set => _maxTime = value;
		}

		public string TestGeneratedItems
		{
			get => _testGeneratedItems;
			set => _testGeneratedItems = value;
		}

		public int UnitsToDeliver
		{
			get => _unitsToDeliver;
			set => _unitsToDeliver = value;
		}

		public bool HasTimeLimit => MaxTime > 0;
		/// <summary>
		/// Zero or below disables the life limit, matching how MaxTime is treated.
		/// </summary>
		public bool HasLifeLimit => MaximumDeathCount > 0;

		public ObjectiveRequirementMode GenerationMode
		{
			get => _generationMode;
			set => _generationMode = value;
		}

		public float LiftMovementDelay => _liftMovementDelay;
		public float PatienceFactor => _patienceFactor;
		public float UpperLiftLimitOffset => _upperLiftLimitOffset;
		public float LowerLiftLimitOffset => _lowerLiftLimitOffset;

		public float SpawnPointOffset
		{
			get => _spawnPointOffset;
			set => _spawnPointOffset = value;
		}

		public bool UseCameraZoom => _useCameraZoom;

		public float CameraOffset
		{
			get => _cameraOffset;
			set => _cameraOffset = value;
		}

		public float BaseLevelOffset => _baseLevelOffset;

		public float CameraSizeOffset
		{
			get => _cameraSizeOffset;
			set => _cameraSizeOffset = value;
		}

		public bool PlayerCanFail
		{
			get => _playerCanFail;
			set => _playerCanFail = value;
		}

		public bool UsePatience
		{
			get => _usePatience;
			set => _usePatience = value;
		}

		public bool ShowSteeringButtons
		{
			get => _showSteeringButtons;
			set => _showSteeringButtons = value;
		}

		public bool ShowPauseButton
		{
			get => _showPauseButton;
			set => _showPauseButton = value;
		}

		public string Id
		{
			get => _id;
			set => _id = value;
		}

		public List<ObjectiveItem> Requirements
		{
			get => _requirements;
			set => _requirements = value;
		}

		public int MaximumDeathCount
		{
			get => _maximumDeathCount;
			set => _maximumDeathCount = value;
		}

		public int NumberOfFloors
		{
			get => _numberOfFloors;
			set => _numberOfFloors = value;
		}

		public float PassengerIntervalMin
		{
			get => _passengerIntervalMin;
			set => _passengerIntervalMin = value;
		}

		public float PassengerIntervalMax
		{
			get => _passengerIntervalMax;
			set => _passengerIntervalMax = value;
		}

		public int LevelNumber
		{
			get => _levelNumber;
			set => _levelNumber = value;
		}

		public float FixedTransitionMovement => _fixedTransitionMovement;
		/// <summary>
		/// Equals(0f) is an exact comparison, so any nonzero offset, however tiny, counts as set.
		/// </summary>
		public bool HasCameraSizeOffset => !CameraSizeOffset.Equals(0f);

		public bool HasCameraOffset => !CameraOffset.Equals(0f);
		public bool ShowSlappyAd => _showSlappyAd;

		/// <summary>
		/// Half the units, rounded up. For example 7 units cost 4, 8 units cost 4, and 0 units cost
		/// 0.
		/// </summary>
		public int SkipCost => Mathf.CeilToInt(UnitsToDeliver / 2f);

		public List<PassengerSetup> TestPassengerSetups
		{
			get => _testPassengerSetups;
			set => _testPassengerSetups = value;
		}

		public override string ToString()
		{
			return Id;
		}

		/// <summary>
		/// Copies every StaticData field from existing onto this object by reflection. Non-static
		/// fields such as requirements, id and limits stay untouched. A new StaticData field is
		/// picked up without further changes here.
		/// </summary>
		public void ReadVisualData(Objective existing)
		{
			var fields = GetType().GetAllFieldsWithAttribute<StaticDataAttribute>().ToArray();
			foreach (var field in fields)
			{
				var value = field.GetValue(existing);
				field.SetValue(this, value);
			}
		}

		/// <summary>
		/// Splits UnitsToDeliver into passenger items whose total weight equals it exactly, then
		/// assigns platforms to them. Recently unlocked setups are used first, in queue order,
		/// whenever one fits the remaining weight. Throws if the sum ends up wrong.
		/// </summary>
		public List<ObjectiveItem> GenerateObjectiveRequirements(List<PassengerSetup> possiblePassengers, IEnumerable<PassengerSetup> recentlyUnlocked)
		{
			// We can only allow one-unit spawns from the 1-weight type.
			// We need to find the 1-weight type so that we can use it to simplify generation,
			// since there will only ever be one of that type.
			var defaultSingleUnitType =
				possiblePassengers
					.Where(p => p.Type.Weight == 1)
					.GetRandomElement();

			// The block below only logs and does not return, so a null recentlyUnlocked still
			// fails at the Queue constructor afterwards.
			var result = new List<ObjectiveItem>();
			// Start of the generation validation
			// This if statement exists to trace out a bug
			if (recentlyUnlocked == null)
			{
				if (Unity.Cloud.UserReporting.Plugin.UnityUserReporting.CurrentClient == null)
				{
					var configuration = new Unity.Cloud.UserReporting.Client.UserReportingClientConfiguration();
					Unity.Cloud.UserReporting.Plugin.UnityUserReporting.Configure(configuration); 
				}
				// Aggregate with no seed throws on an empty possiblePassengers.
				string allPossiblePassengers = possiblePassengers.Select(up => $"{up.ColorId}:{up.TypeId}").Aggregate((a, b) => a + "\n" + b);
				var message = $"Exception about to happen! recentlyUnlocked is null. Objective {Id}. possiblePassengers:\n{allPossiblePassengers}"; 
				Unity.Cloud.UserReporting.Plugin.UnityUserReporting.CurrentClient.LogEvent(Unity.Cloud.UserReporting.UserReportEventLevel.Error, message);
			}
			// End of the generation validation
			var recentlyUnlockedQueue = new Queue<PassengerSetup>(recentlyUnlocked);
			// This is a copy, so removing exhausted types during generation never touches the
			// caller's list.
			var availablePassengers = possiblePassengers.ToList();
			var remainingWeight = UnitsToDeliver;
			while (remainingWeight > 0)
			{
				// This is the maximum weight that can be spawned this time
				var units = Random.Range(1, remainingWeight + 1);

				// Check if there's any spawns available for the weight available
				var possiblePeoples = availablePassengers.Where(p => p.Type.Weight <= units);
				
				// No valid candidates found, this is the last spawn
				if (!possiblePeoples.Any())
				{
					// Pads the leftover weight onto the existing weight-1 item. This assumes such
					// an item is already in result, otherwise First throws. Because weight-1 items
					// count one unit each, adding remainingWeight to Count keeps the total exact.
					var firstOfType = result.First(i => i.PassengerTypeId == defaultSingleUnitType.TypeId);
					firstOfType.Count += remainingWeight;
					break;
				}
				
				// A recent unlock heavier than the remaining weight goes behind the others, so one that fits comes first
				for (var skipped = 0; skipped < recentlyUnlockedQueue.Count && recentlyUnlockedQueue.Peek().Type.Weight > remainingWeight; skipped++)
					recentlyUnlockedQueue.Enqueue(recentlyUnlockedQueue.Dequeue());

				// This is the "ideal" unit/passenger
				var selectedPassenger = recentlyUnlockedQueue.Any(p => p.Type.Weight <= remainingWeight) ? 					
					// A suitable recent unlock type was found, use it!
					recentlyUnlockedQueue.Dequeue()
					
					// The unit wasn't recently unlocked, just get a completely random spawn that fits the weight of this batch
					: availablePassengers
						.Where(p => p.Type.Weight <= units)
						.GetRandomElement();
				
				// Calculate spawned weight
				var selectedWeight = selectedPassenger.Type.Weight;
				// This is the number of directly spawned units
				var directSpawns = Mathf.FloorToInt((float) selectedWeight / selectedPassenger.Type.Weight);
				// This is the weight we're burning by direct spawns
				var burnedWeight = directSpawns * selectedPassenger.Type.Weight;

				// Create the directly spawned item
				// Either get a previous item with the same type and color, or create it
				var directSpawnedItem = result.FirstOrDefault(i =>
					i.PassengerTypeId == selectedPassenger.TypeId
					&& i.PassengerColorId == selectedPassenger.ColorId) ??
				                        new ObjectiveItem
					                        {
						                        PassengerColorId = selectedPassenger.ColorId,
						                        PassengerTypeId = selectedPassenger.TypeId,
						                        // Restrict the number of instances from large passengers
						                        MaxActiveInstances = selectedPassenger.Type.Weight > 2 ? 1 : -1,
					                        };

				// selectedWeight equals the type weight, so directSpawns is always 1 and
				// burnedWeight is that weight. For example, a weight-3 type adds one to Count and
				// burns 3.
				directSpawnedItem.Count += directSpawns;

				// A dequeued recent unlock may weigh more than units but never more than
				// remainingWeight, so this never goes negative.
				remainingWeight -= burnedWeight;
				
				// Remove the added passenger type from the pool if we're done with it
				if (selectedPassenger.Type.Weight > remainingWeight)
				{
					// A type heavier than what is left can never fit again, so it is dropped to
					// keep later filters honest.
					availablePassengers.Remove(selectedPassenger);
				}

				if (!result.Contains(directSpawnedItem))
					result.Add(directSpawnedItem);
			}

			// TotalWeight looks types up through ContentManager, so the check depends on the
			// setups' types being present in the library.
			if (result.Sum(i => i.TotalWeight) != UnitsToDeliver)
			{
				throw new InvalidOperationException(
					"The units randomized did not match the units to deliver, this should never happen.");
			}
			
			// Determine how many platforms of each type to spawn
			RandomizePlatformColors(result);

			return result;
		}

		/// <summary>
		/// Editor helper that runs the generator 500 times to surface exceptions, then keeps only
		/// the last result as text. It throws if the test lists are unset.
		/// </summary>
		public void TestGenerate()
		{
			List<ObjectiveItem> items = null;
			for (int i = 0; i < 500; i++)
			{
				items = GenerateObjectiveRequirements(_testPassengerSetups, _testPassengerSetupsRecentlyUnlocked);
			}
			var sb = new System.Text.StringBuilder();
			foreach (var item in items)
			{
				sb.AppendLine(item.ToString());
			}
			sb.AppendLine("Sum: " + items.Sum(i => i.TotalWeight));
			_testGeneratedItems = sb.ToString();
		}

		/// <summary>
		/// Gives each item between 1 and 3 platforms while always leaving at least one for every
		/// later item. The budget is two per floor minus two. For example, 4 floors give 6
		/// platforms; with 3 items the first may take up to min(3, 1+6-3)=3.
		/// </summary>
		public void RandomizePlatformColors(List<ObjectiveItem> items)
		{
			int platformsRemaining = (NumberOfFloors * 2) - 2;
			var itemsRemaining = items.Count;
			// Go through the biggest leaders first
			// Specifically so that a large spawn will be more likely to have more platforms with 
			// the correct color
			foreach (var item in items.OrderByDescending(i => i.Count))
			{
				// Determine how many platforms need to be left over for the remaining item requirements
				// We have this lower limit:
				var remainingOptimalSetting = 1 + (platformsRemaining - itemsRemaining);

				// Next determine how many platforms we have room for
				// Maximum is of course platforms remaining
				// But we should also limit the spawn to 3, so that we can't spawn 4+ of a single type
				// on a level with the limitation of 3 platforms maximum
				var max = Mathf.Min(3, remainingOptimalSetting);
				// Random.Range with int arguments excludes the upper bound, hence max + 1.
				item.PlatformsGenerated = Random.Range(1, max + 1);

				// Determine platforms remaining
				platformsRemaining -= item.PlatformsGenerated;
				// If there are more items than platforms, max drops below 1 and Range(1, max+1)
				// returns 1, so the budget can be overspent.
				itemsRemaining--;
			}
		}
	}

	/// <summary>
	/// Marks the Objective fields that ReadVisualData copies between objectives.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class StaticDataAttribute : Attribute
	{
	}
}
