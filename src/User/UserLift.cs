/*
 * Tracks one lift a player has: how many speed and capacity upgrades were bought and when it was
 * acquired. The effective stats add those upgrade counts to the base values of a LiftProfile
 * looked up by LiftId in ContentManager.Lifts. That profile is fetched on first use and then
 * cached, so LiftId must name a known lift before any derived property or ToString is read.
 * Ownership depends only on whether Aquire has set AquiredAt.
 */
using System;
using Valdaro.Core;
using Newtonsoft.Json;
using UnityEngine;

namespace Valdaro.User
{
    /// <summary>
    /// Single lift of user.
    /// </summary>
    public class UserLift: ILiftUpgrade
    {
        private LiftProfile _currentLift;

        public UserLift(string id)
        {
            LiftId = id;
        }

        /// <summary>
        /// Identifier of the lift.
        /// </summary>
        public string LiftId { get; set; }

        public int CapacityUpgrades { get; set; }

        public int SpeedUpgrades { get; set; }

        [JsonIgnore]
        public bool IsOwned
        {
            get
            {
                return AquiredAt.HasValue;
            }
        }

        [JsonProperty]
        public DateTime? AquiredAt { get; private set; }

        [JsonIgnore]
        public LiftProfile Profile
        {
            // The cache is never cleared, so changing LiftId after the first read keeps returning
            // the old profile.
            get { return _currentLift ?? (_currentLift = ContentManager.Lifts.GetItemById(LiftId)); }
        }

        [JsonIgnore]
        public int TotalSpeed
        {
            get { return Profile.Speed + SpeedUpgrades; }
        }
        
        [JsonIgnore]
        public int TotalCapacity
        {
            get { return Profile.Capacity + CapacityUpgrades; }
        }

        [JsonIgnore]
        public bool CanUpgradeSpeed
        {
            // With base Speed 3, SpeedUpgrades 2 and MaxSpeed 6, TotalSpeed is 5, which is below
            // 6, so one more upgrade is allowed.
            get { return TotalSpeed < Profile.MaxSpeed; }
        }

        [JsonIgnore]
        public bool CanUpgradeCapacity
        {
            get { return TotalCapacity < Profile.MaxCapacity; }
        }

        /// <summary>
        /// Mark lift as aquired.
        /// </summary>
        public void Aquire()
        {
            AquiredAt = DateTime.UtcNow;
        }

        public override string ToString()
        {
            return Profile.Name;
        }
    }
}
