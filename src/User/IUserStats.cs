/*
 * Contract for a user's progress: best floor and score, tutorial and checkpoint flags, unlocked
 * passengers, restart and play-button counters, ad state, and queries per stage, passenger and
 * pickup.
 */
using System.Collections.Generic;
using Valdaro.Core;

namespace Valdaro.User
{
    public interface IUserStats
    {
        int HighestFloor { get; }
        int HighestScore { get; }
        bool HasCompletedTutorial { get; }
        bool HasSeenCheckpointPopup { get; }
        string CheckpointStage { get; }

        /// <summary>
        /// Both unlock lists have setters, unlike the other properties, so callers may replace them
        /// whole.
        /// </summary>
        List<PassengerSetup> UnlockedPassengerTypes { get; set; }
        List<string> UnlockedPassengerVariations { get; set; }

        int CurrentRestarts { get; }
        int CurrentPlayButtonPresses { get; }
        bool AdsDisabled { get; }
        bool HasNewRecord { get; }

        /// <summary>
        /// Each query takes one game object, and the interface leaves the membership test to the
        /// implementation.
        /// </summary>
        bool HasPassengerUnlocked(PassengerSetup type);

        bool HasCompletedStage(Stage stage);
        bool HasUnlockedStage(Stage stage);
        bool HasSeenPickup(IPickup pickup);
    }
}
