/*
 * Contract for one stage's play session, exposing the current, previous, pending and
 * delayed-destroy objective sessions, the lift, scoring totals and the time and thrust budgets.
 * SetupNextObjective builds an objective from user stats, and Refresh advances the session with a
 * flag for whether the countdown runs. ConsumeThrust and AddThrustTime change remaining thrust,
 * alongside the ThrustDepleted and TimeDepleted events. The SessionState, MoveState and
 * PassengerState enums used across gameplay are also declared here.
 */
using Fox;
using Valdaro.Core;
using Valdaro.Visuals;
using Valdaro.Services;
using Valdaro.User;
using System;
using System.Collections.Generic;

namespace Valdaro.Gameplay
{
    public interface IStageSession : IGameComponent
    {
        float ElapsedTime { get; }
        IObjectiveSession CurrentObjective { get; }
        bool IsRunning { get; }
        float SpeedMultiplier { get; }
        int HighestFloorWithArrivers { get; }
        LiftConstants LiftConstants { get; }
        PassengerConstants PassengerConstants { get; }
        float ScreenMultiplier { get; }
        ILift Lift { get; }
        SessionState State { get; }
        FoxBase CoroutineRunner { get; }
        float RemainingThrust { get; }
        Stage Stage { get; }
        float SpeedChangesMultiplier { get; }
        IGameCamera GameCamera { get; }
        float RemainingTimeInSeconds { get; }
        GameConstants Constants { get; }
        int PassengersDelivered { get; }
        IUserSettings UserSettings { get; }
        IObjectiveSession PreviousObjective { get; }
        IObjectiveSession PendingObjective { get; }
        bool IsCompleted { get; }
        bool IsPaused { get; }
        bool IsInFirstObjective { get; }
        bool IsActive { get; }
        int DeadPassengers { get; }
        int FloorBonus { get; }
        int TimeBonus { get; }
        int DeliveredPassengersBonus { get; }
        int DeadPassengersBonus { get; }
        float Progression { get; }
        int ReviveAttempts { get; }
        IObjectPoolHandler PoolHandler { get; }
        List<PassengerSetup> UnlockedPassengers { get; set; }
        List<PassengerVisuals> UnlockedPassengerVariations { get; set; }
        IGift AwardedGift { get; }
        bool GiftWasDoubled { get; }
        bool HasTimeLimit { get; }
        bool HasLifeLimit { get; }
        PickupHolder[] PickupHolders { get; set; }
        IObjectiveSession DelayedDestroyObjective { get; }

        event Action ThrustDepleted;
        event Action TimeDepleted;

        void ConsumeThrust(float deltaTime);
        void PassengerDied(IPassenger passenger);
        void OutroCompleted(IGift gift, GiftPickupEventData eventData);
        IObjectiveSession SetupNextObjective(bool setupFollowing, IUserStats userStats);
        void Refresh(float deltaTime, bool refreshCountdown);
        IObjectiveSession GetPreviousObjective(IObjectiveSession session);
        void ConfirmArrivers(IEnumerable<IPassenger> undocked, ILevel level);
        void UpdateLift(ILiftProfile newLift, ILiftUpgrade upgrades, bool createLiftNow);
        /// <summary>
        /// The objective parameter is optional; calling CreateLift() passes null.
        /// </summary>
        void CreateLift(IObjectiveSession objectiveSession = null);
        int CalcScoreForArrivers(int arrivalCount);
        void DestroyPreviousIfNeeded(IObjectiveSession prevObjective);
        void SetRemainingTime(float remainingTime);
        void SetRemainingLives(int remainingLives);
        void AddThrustTime(float additionalTime);
        void HandleSpeedChange(IPickup pickup);
    }

    /// <summary>
    /// Running is 0, so an unset SessionState reads as Running, not Paused or Done.
    /// </summary>
    public enum SessionState
    {
        Running,
        Paused,
        Completed,
        Done,
        GameOver
    }

    /// <summary>
    /// Values are DownThrust -1, PostUpThrust 0, UpThrust 1, PostDownThrust 2; the default 0 is
    /// PostUpThrust, and the two thrust states carry the signs -1 and +1.
    /// </summary>
    public enum MoveState
    {
        DownThrust = -1, PostUpThrust, UpThrust = 1, PostDownThrust
    }

    /// <summary>
    /// Inactive is -1 and the rest count up from Walking 0 to TurnAndEnqueue 12, so
    /// default(PassengerState) is Walking, not Inactive.
    /// </summary>
    public enum PassengerState
    {
        Inactive = -1, Walking, Running, Queued, Waiting, Dying, ReachedLift, EnteringLift, RidingLift, ExitingLift, WalkingAway, PrepareForBoarding, Celebrating, TurnAndEnqueue
    }
}
