/*
 * Contract for a user's profile, holding owned lifts, received gifts, current lift data, session
 * counters and a last-seen time, with queries and updates for lift ownership.
 */
using System;
using System.Collections.Generic;
using Valdaro.Core;

namespace Valdaro.User
{
    public interface IUserProfile
    {
        List<UserLift> Lifts { get; }
        List<ReceivedGift> Gifts { get; }
        UserLift CurrentLiftData { get; }
        int SessionCount { get; set; }
        int AppSessionCount { get; set; }
        DateTime LastSeenAt { get; set; }
        /// <summary>
        /// OwnsLift takes the concrete LiftProfile, while AquireLift takes the ILiftProfile
        /// interface.
        /// </summary>
        bool OwnsLift(LiftProfile lift);
        void AquireLift(ILiftProfile profile);
    }
}
