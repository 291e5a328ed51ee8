/*
 * Holds the logged-in user's serialized lift ownership, selected lift, received gifts and Facebook
 * link, and keeps the lift list in step with the library in ContentManager.Lifts. The list is
 * built from library entries with Order above zero, sorted by Order. AddDefaultLifts seeds it, and
 * UpdateLifts reconciles a saved list by adding new entries, dropping vanished ones and
 * re-sorting. CurrentLift and CurrentLiftData resolve the selected id lazily and cache it, so
 * selection changes must go through UpdateLiftProfile, which clears both caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Valdaro.Core;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Valdaro.User
{
	/// <summary>
	/// Represents the profile for the currently logged in user, and contains user data
	/// </summary>
	public class UserProfile : IUserProfile
	{
		[JsonProperty]
		public string SelectedLiftId { get; private set; }

		[JsonProperty]
		public List<UserLift> Lifts { get; private set; }

		[JsonProperty]
		public List<ReceivedGift> Gifts { get; private set; }

		[JsonProperty]
		public string ConnectedFacebookId { get; private set; }

		/// <summary>
		/// The lists start empty rather than null so the Any and FirstOrDefault queries below work
		/// before any lift is added; LastSeenAt starts at creation time in UTC.
		/// </summary>
		public UserProfile()
		{
			Lifts = new List<UserLift>();
			Gifts = new List<ReceivedGift>();
			LastSeenAt = System.DateTime.UtcNow;
		}

		private LiftProfile _currentLift;

		[JsonIgnore]
		public LiftProfile CurrentLift
		{
			get
			{
				// Falls back to the id "1" when nothing is selected and stores it, so later reads
				// and serialization see the same id.
				if (SelectedLiftId == null)
				{
					SelectedLiftId = "1";
				}
				// Caches the resolved library profile until UpdateLiftProfile clears it, so
				// assigning SelectedLiftId any other way would leave this value stale.
				return _currentLift ?? (_currentLift = ContentManager.Lifts.GetItemById(SelectedLiftId));
			}
		}

		private UserLift _currentLiftData;

		[JsonIgnore]
		public UserLift CurrentLiftData
		{
			get
			{
				if (SelectedLiftId == null)
				{
					SelectedLiftId = "1";
				}
				// Null when the user's list has no entry for the selected id; a null result is not
				// cached, so the lookup repeats on each read until an entry exists.
				return _currentLiftData ?? (_currentLiftData = Lifts.FirstOrDefault(l => l.LiftId == SelectedLiftId));
			}
		}

		[JsonIgnore]
		public bool HasAnyLifts
		{
			get
			{
				return Lifts.Any();
			}
		}

		[JsonIgnore]
		public bool HasUnconfirmedGifts
		{
			get
			{
				return UnconfirmedGifts.Any();
			}
		}

		[JsonIgnore]
		public IEnumerable<ReceivedGift> UnconfirmedGifts
		{
			get
			{
				// Lazily evaluated, so each enumeration re-checks IsConfirmed against the current
				// Gifts list.
				return Gifts.Where(g => !g.IsConfirmed);
			}
		}

		[JsonIgnore]
		public bool IsFacebookConnected
		{
			get
			{
				return !string.IsNullOrEmpty(ConnectedFacebookId);
			}
		}
	
		public int SessionCount { get; set; }

		public int AppSessionCount { get; set; }

		public System.DateTime LastSeenAt { get; set; }

		public bool OwnsLift(LiftProfile lift)
		{
			// Lifts absent from the user's list count as not owned.
			var userLift = Lifts.FirstOrDefault(l => l.LiftId == lift.Id);

			return userLift != null && userLift.IsOwned;
		}

		public void AquireLift(ILiftProfile profile)
		{
			var userLift = GetLift(profile);
			// A lift missing from the user's list is logged and ignored rather than added.
			if (userLift == null)
			{
				Debug.LogError("Failed to find lift when trying to aquire it: "+profile.Name);
				return;
			}

			userLift.Aquire();
		}

		[CanBeNull]
		private UserLift GetLift(ILiftProfile profile)
		{
			return GetLift(profile.Id);
		}

		public void UpdateLiftProfile(ILiftProfile newProfile)
		{
			// Clearing both caches makes CurrentLift and CurrentLiftData re-resolve against the
			// new id on their next read.
			SelectedLiftId = newProfile.Id;
			_currentLift = null;
			_currentLiftData = null;
		}


		public bool TryUpgradeLift(int speedUpgrade, int capacityUpgrade)
		{
			// Adds the amounts to the selected lift's counters with no bounds check; returns false
			// only when the user has no entry for the selected lift.
			if (CurrentLiftData != null)
			{
				CurrentLiftData.CapacityUpgrades += capacityUpgrade;
				CurrentLiftData.SpeedUpgrades += speedUpgrade;
				return true;
			}

			return false;
		}

		public void AddAllLifts()
		{
			// Rebuilds the list from the library first, so the loop then acquires every listed
			// lift not yet owned, ignoring the LockedLifts start value.
			ResetLifts();
			foreach (var lift in Lifts)
			{
				if(lift.IsOwned) continue;
				lift.Aquire();
			}
		}

		public void ResetLifts()
		{
			Lifts.Clear();
			AddDefaultLifts();
		}

		public void AddDefaultLifts()
		{
			// Appends, so a caller wanting a fresh list clears it first, as ResetLifts does.
			Lifts.AddRange(
				ContentManager.Lifts
				              .Where(l => l.Order > 0)
				              .OrderBy(l => l.Order)
				              .Select(l => new UserLift(l.Id))
			);

			// The base lift is the first library entry and becomes the selection in both branches;
			// in the unlock-all branch it is owned only if the loop acquires it.
			var baseLift = GetLift(ContentManager.Lifts.First().Id);
			if (ContentManager.GameConstants.StartValues.UnlockAllLifts)
			{
				foreach (var lift in Lifts.Where(lift => !ContentManager.GameConstants.StartValues.LockedLifts.Contains(lift.LiftId)))
				{
					lift.Aquire();
				}
			}
			else
			{
				baseLift.Aquire();
			}
			UpdateLiftProfile(baseLift.Profile);
		}

		public void UpdateLifts()
		{
			var allLifts = ContentManager.Lifts
			              .Where(l => l.Order > 0)
			              .OrderBy(l => l.Order)
			              .Select(l => new UserLift(l.Id))
			              .ToList();
			
			//used to reset order after adding new missing lifts
			var liftOrders = ContentManager.Lifts
			                               .Where(l => l.Order > 0)
			                               .ToDictionary(l => l.Id, l => l.Order);
			
			//used to check the selected lift against the lifts in the library
			var libraryLiftIds = allLifts.Select(l => l.LiftId).ToList();

			//check for missing lifts
			foreach (var lift in allLifts)
			{
				// New lifts are appended at the end here; the sort below moves them to their
				// library position.
				if (Lifts.All(l => l.LiftId != lift.LiftId))
				{
					Debug.Log("Adding new found lift to user profile: "+lift.LiftId);
					Lifts.Add(lift);
				}
			}

			//check for incorrect lifts
			var removeLifts = Lifts.Where(l => !liftOrders.ContainsKey(l.LiftId)).ToArray();
			// Entries whose id is not a library lift with Order above zero are dropped, along with
			// their ownership and upgrades.
			foreach (var lift in removeLifts)
			{
				Lifts.Remove(lift);
				Debug.Log("Removing lift as it's no longer present in library: "+lift.LiftId);
			}

			//re-order the lifts
			Lifts = Lifts.OrderBy(ul => liftOrders[ul.LiftId]).ToList();
			
			// After the removal step every remaining id is a liftOrders key, so the sort above
			// cannot miss; the selection is kept when unset or still in the library.
			if(SelectedLiftId == null || libraryLiftIds.Contains(SelectedLiftId)) return;
			
			//update the current used lift, if it was removed we switch to the first owned lift with a capacity of at least 3
			var baseLift = GetLift(ContentManager.Lifts.First(l => l.Capacity >= 3 && OwnsLift(l)).Id);
			UpdateLiftProfile(baseLift.Profile);
		}

		public void UnlockLift(ILiftProfile lift)
		{
			var userLift = GetLift(lift.Id);
			userLift.Aquire();
		}

		public ILiftProfile CollectGift(IGift gift)
		{
			Gifts.Add(new ReceivedGift(gift));
			// The gift is recorded whether or not it awards a lift; at most one lift is unlocked
			// per collection and it is returned, otherwise null.
			if (gift.HasLiftAward)
			{
				var lift = CheckLiftInGift(gift);
				if (lift != null)
				{
					UnlockLift(lift);
					return lift;
				}
			}
			return null;
		}

		public void ConnectFacebook(string fbid)
		{
			ConnectedFacebookId = fbid;
		}

		public void UpdateAppSessionCount()
		{
			// Each call stamps the current UTC time and counts one more app session; SessionCount
			// is not touched here.
			LastSeenAt = System.DateTime.UtcNow;
			AppSessionCount++;
		}

		[CanBeNull]
		public UserLift GetLift(string liftId)
		{
			return Lifts.FirstOrDefault(l => l.LiftId == liftId);
		}

		public ILiftProfile CheckLiftInGift(IGift gift)
		{
			// Picks the first awarded lift, in AwardedLiftIds order, that the user's lift list holds
			// and the user does not own. Returns null when there is none.
			return gift.AwardedLiftIds.Select(liftId => ContentManager.Lifts.GetItemById(liftId)).FirstOrDefault(lift => GetLift(lift.Id) != null && !OwnsLift(lift));
		}
	}
}
