/*
 * Records per-user progress as lists of stage ids, pickup group ids, passenger setups and
 * variation names, each kept free of duplicates like a set. The constructor creates none of the
 * lists, so every write method first creates its list when null and every query treats a null list
 * as empty. The unlock and lock methods return only the items whose state actually changed in that
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdaro.Core;

namespace Valdaro.User
{
	/// <summary>
	/// Gameplay relevant cached stats for the current user profile.
	/// </summary>
	[Serializable]
	public class UserStats : IUserStats
	{
		public UserStats()
		{

		}

		public int HighestScore { get; set; }

		public int HighestFloor { get; set; }

		public bool HasCompletedTutorial { get; set; }

		public bool HasSeenCheckpointPopup { get; set; }

		public List<PassengerSetup> UnlockedPassengerTypes { get; set; }

		public List<string> UnlockedPassengerVariations { get; set; }

		public List<string> CompletedStages { get; set; }

		public List<string> UnlockedStages { get; set; }

		public List<string> SeenPickups { get; set; }

		/// <summary>
		/// Other type than 'Stage' to avoid circular dependency
		/// </summary>
		public string CheckpointStage { get; set; }

		public int CurrentRestarts { get; set; }
		public int CurrentPlayButtonPresses { get; set; }

		public bool AdsDisabled { get; set; }
		public bool HasNewRecord { get; set; }

		public void StageCompleted(Core.Stage stage)
		{
			if (CompletedStages == null)
			{
				CompletedStages = new List<string>();
			}

			// Repeated calls for the same stage id leave the list unchanged.
			if (!CompletedStages.Contains(stage.Id))
			{
				CompletedStages.Add(stage.Id);
			}
		}

		public void StageUnlocked(Core.Stage stage)
		{
			if (UnlockedStages == null)
			{
				UnlockedStages = new List<string>();
			}

			if (!UnlockedStages.Contains(stage.Id))
			{
				UnlockedStages.Add(stage.Id);
			}
		}

		public void PickupSeen(Core.IPickup pickup)
		{
			if (SeenPickups == null)
			{
				SeenPickups = new List<string>();
			}

			// Keyed by GroupId, so every pickup sharing a group counts as seen once any one of
			// them is.
			if (!SeenPickups.Contains(pickup.GroupId))
			{
				SeenPickups.Add(pickup.GroupId);
			}
		}

		public List<PassengerSetup> UnlockPassengers(params PassengerSetup[] stagePassengersToUnlock)
		{
			if (UnlockedPassengerTypes == null)
			{
				UnlockedPassengerTypes = new List<PassengerSetup>();
			}

			var unlockedNow = new List<PassengerSetup>();

			foreach (var passengerSetup in stagePassengersToUnlock)
			{
				// Membership uses Equals, and items added earlier in the same call are already in
				// the list; with [A] stored, UnlockPassengers(A, B, B) adds B once and returns
				// [B].
				if (UnlockedPassengerTypes.Any(p => p.Equals(passengerSetup))) continue;

				UnlockedPassengerTypes.Add(passengerSetup);
				unlockedNow.Add(passengerSetup);
			}

			return unlockedNow;
		}

		public List<string> UnlockPassengerVariations(params string[] stagePassengersToUnlock)
		{
			if (UnlockedPassengerVariations == null)
			{
				UnlockedPassengerVariations = new List<string>();
			}

			var unlockedNow = new List<string>();

			foreach (var passengerVariation in stagePassengersToUnlock)
			{
				// Same rule for variation names, compared with string Equals, so case and exact
				// spelling matter.
				if (UnlockedPassengerVariations.Any(p => p.Equals(passengerVariation))) continue;

				UnlockedPassengerVariations.Add(passengerVariation);
				unlockedNow.Add(passengerVariation);
			}

			return unlockedNow;
		}

		public List<PassengerSetup> LockPassengers(params PassengerSetup[] passengersToLock)
		{
			var lockedNow = new List<PassengerSetup>();

			// With no list nothing can be locked, and the list is left null.
			if (UnlockedPassengerTypes == null)
			{
				return lockedNow;
			}

			foreach (var passengerSetup in passengersToLock)
			{
				// Removes one stored element equal to each argument and reports the requested
				// value; a repeated argument finds nothing the second time when only one match was
				// stored.
				var unlockedPassengerType = UnlockedPassengerTypes.FirstOrDefault(p => p.Equals(passengerSetup));
				if (unlockedPassengerType == null) continue;

				UnlockedPassengerTypes.Remove(unlockedPassengerType);
				lockedNow.Add(passengerSetup);
			}

			return lockedNow;
		}

		public bool HasPassengerUnlocked(PassengerSetup type)
		{
			// A null list reads as nothing unlocked.
			return UnlockedPassengerTypes != null && UnlockedPassengerTypes.Any(p => p.Equals(type));
		}

		public bool HasCompletedStage(Core.Stage stage)
		{
			return CompletedStages != null && CompletedStages.Contains(stage.Id);
		}

		public bool HasUnlockedStage(Core.Stage stage)
		{
			return UnlockedStages != null && UnlockedStages.Contains(stage.Id);
		}

		public bool HasSeenPickup(Core.IPickup pickup)
		{
			return SeenPickups != null && SeenPickups.Contains(pickup.GroupId);
		}
	}
}
