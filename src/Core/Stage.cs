/*
 * Serialized definition of one stage: its ordered objectives, visuals, passenger visuals per type,
 * allowed pickups, completion rewards and unlocks, optional forced lift, audio and sort order.
 * Derived values come from these fields: floor count, progress through an objective, and a
 * checkpoint cost summed over earlier stages read from ContentManager. For IUpdateable, ReadValues
 * copies a subset of fields from another stage and Clone makes a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fox;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Visuals;
using Newtonsoft.Json;
using UnityEngine;

namespace Valdaro.Core
{
	[Serializable]
	public class Stage : IUpdateable<Stage>
	{
		#region Data
		[UsedImplicitly, SerializeField, ReadOnly]
		private string _id;

		[UsedImplicitly,SerializeField]
		private List<Objective> _objectives;

		[UsedImplicitly, SerializeField, HideInInspector]
		private int _thrustAllowance;

		[UsedImplicitly,SerializeField,Header("Which visuals should we use on this stage?")]
		private StageVisuals _visuals;

		[UsedImplicitly, SerializeField]
		private List<PassengerVisuals> _passengerVisuals;

		[UsedImplicitly, SerializeField, Header("What pickups are allowed on this stage?"), PickupId]
		private string[] _availablePickups;

		[UsedImplicitly, SerializeField, Header("What gift should we award the player on stage complete?"), GiftId]
		private string _giftId;

		[UsedImplicitly, SerializeField, Header("Which passenger types will be unlocked on stage complete?")]
		private List<PassengerSetup> _passengersToUnlock;

		[UsedImplicitly, SerializeField, Header("Which passenger visual variations will be unlocked on stage complete?"),PassengerVisualVariationId]
		private List<string> _passengerVariationsToUnlock;

		[UsedImplicitly, SerializeField, Header("Should we show an ad when user finish this stage?")]
		private bool _showAdOnCompletion;

		[UsedImplicitly, SerializeField]
		private Material _coloredPlatformMaterial;

		/// <summary>
		/// LiftId("None") passes "None" to the attribute as its null-value text; HasForcedLift is
		/// false for a null or empty id.
		/// </summary>
		[UsedImplicitly, SerializeField, LiftId("None")]
		private string _forcedLiftId;

		[UsedImplicitly,SerializeField]
		private ExtendedAudioClip _environmentClip;

		[UsedImplicitly, SerializeField]
		private int _maxSimultaneousPickups = 2;

		[UsedImplicitly, SerializeField]
		private bool _keepPreviousObjectiveAlive;

		[UsedImplicitly, SerializeField]
		private int _order;

		[UsedImplicitly,SerializeField, Header("Misc")]
		private bool _preCreateNextObjective = true;

		[UsedImplicitly,SerializeField]
		private float _liftVerticalStartPosition = -5;
		#endregion

		#region Cache
		private string _cachedRequirementsAsString;
		private int? _uniqueNumberOfColors;
		#endregion

		/// <summary>
		/// Gives a stage built in code an empty objective list; deserialized data can replace it.
		/// </summary>
		public Stage()
		{
			Objectives = new List<Objective>();
		}

		#region Properties


		public bool KeepPreviousObjectiveAlive
		{
			get
			{
				return _keepPreviousObjectiveAlive;
			}
		}

		public int Order
		{
			get
			{
				return _order;
			}
		}

		public bool ShowAdOnCompletion
		{
			get
			{
				return _showAdOnCompletion;
			}
		}

		public float LiftVerticalStartPosition
		{
			get
			{
				return _liftVerticalStartPosition;
			}
		}
		[JsonIgnore]
		public int FloorCount
		{
			get
			{
				// Example: objectives with 2, 3 and 4 floors give 9; the sum is recomputed on each
				// read and left out of JSON.
				return Objectives.Sum(o => o.NumberOfFloors);
			}
		}

		public ExtendedAudioClip EnvironmentClip
		{
			get
			{
				return _environmentClip;
			}
			set
			{
				_environmentClip = value;
			}
		}

		public string ForcedLiftId
		{
			get
			{
				return _forcedLiftId;
			}
		}

		public bool HasForcedLift
		{
			get
			{
				return !string.IsNullOrEmpty(_forcedLiftId);
			}
		}

		[JsonIgnore]
		public StageVisuals Visuals
		{
			get
			{
				return _visuals;
			}
		}

		[JsonIgnore]
		public List<PassengerVisuals> PassengerVisuals
		{
			get
			{
				return _passengerVisuals;
			}
		}

		public Material ColoredPlatformMaterial {
			get
			{
				return _coloredPlatformMaterial;
			}
		}

		public int MaxSimultaneousPickups
		{
			get
			{
				return _maxSimultaneousPickups;
			}
		}

		public bool PreCreateNextObjective {
			get
			{
				return _preCreateNextObjective;
			}
		}

		public bool IsTutorial
		{
			get
			{
				// Exact, case-sensitive match; tutorial stages are left out of CheckpointCost.
				return _id == "Tutorial";
			}
		}

		public string GiftId
		{
			get
			{
				return _giftId;
			}
		}

		public bool AllowPickups
		{
			get
			{
				// Needs a non-null array; an empty array means no pickups.
				return _availablePickups.Any();
			}
		}

		public bool HasThrustLimit
		{
			get
			{
				// A zero or negative allowance reports no limit.
				return ThrustAllowance > 0;
			}
		}

		public string[] AvailablePickups
		{
			get
			{
				return _availablePickups;
			}
			set
			{
				_availablePickups = value;
			}
		}

		public int ThrustAllowance
		{
			get
			{
				return _thrustAllowance;
			}
			set
			{
				_thrustAllowance = value;
			}
		}

		public string RequirementsAsString
		{
			get
			{
				return string.Empty;
			}
		}

		public int UniqueNumberOfColors
		{
			get
			{
				return 0;
			}
		}

		public List<Objective> Objectives
		{
			get
			{
				return _objectives;
			}
			set
			{
				_objectives = value;
			}
		}

		public List<PassengerSetup> PassengersToUnlock
		{
			get
			{
				return _passengersToUnlock;
			}
		}

		public string Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		public List<string> PassengerVariationsToUnlock
		{
			get
			{
				return _passengerVariationsToUnlock;
			}
		}
		public int CheckpointCost {
			get
			{
				// Takes every non-tutorial stage with a strictly lower Order, so stages sharing
				// this Order count nothing. Example: earlier objectives with SkipCost 5, 10 and 20
				// give (5 + 10 + 20) × 2 = 70. The sum is recomputed on each read.
				IEnumerable<Stage> previousStages = ContentManager.Stages.Stages.Where(x => x.Order < _order && !x.IsTutorial);
				return previousStages.SelectMany(stage => stage.Objectives).Sum(obj => obj.SkipCost * 2);
			}
		}
		#endregion

		public override string ToString()
		{
			return Id;
		}

		public PassengerVisuals GetVisualsForType(string passengerType)
		{
			try
			{
				// First throws InvalidOperationException when no visuals match, and the catch
				// rethrows it with the type and stage id in the message. With several matches, the
				// first in list order wins.
				return _passengerVisuals.First(pv => pv.TypeId == passengerType);
			}
			catch (InvalidOperationException)
			{
				throw new InvalidOperationException(string.Format("Could not find visuals for passenger type {0} in stage {1}", passengerType, Id));
			}
		}

		public float GetPercentageOfObjective(Objective objective)
		{
			// Fraction of objectives reached, counting this one: the 2nd of 4 gives 2 / 4 = 0.5.
			// An objective not in the list gives 0, or NaN when the list is empty.
			int index = Objectives.IndexOf(objective) + 1;
			return  (float)index / Objectives.Count;
		}

		public string GetProgressLabelText(Objective objective)
		{
			// One-based position: the 2nd of 4 gives "2/4", and an objective not in the list gives
			// "0/4".
			int index =  Objectives.IndexOf(objective);
			return  (index + 1) + "/" + Objectives.Count;
		}

		/// <summary>
		/// Copies objectives, thrust allowance, pickups and gift id; the list and array are shared
		/// by reference with the source, not copied.
		/// </summary>
		public void ReadValues(Stage source)
		{
			_objectives = source.Objectives;
			_thrustAllowance = source.ThrustAllowance;
			_availablePickups = source.AvailablePickups;
			_giftId = source.GiftId;
		}

		/// <summary>
		/// Shallow copy: lists, arrays and assets are shared with the original.
		/// </summary>
		public Stage Clone()
		{
			return (Stage) MemberwiseClone();
		}
	}
}
