/*
 * Contract for one objective's run inside a stage: it exposes lists of levels and platforms,
 * lives, dead passengers, elapsed time and remaining requirements, and is itself an IGameComponent
 * receiving the shared lifecycle calls. CreateLevel adds a level from a left and a right platform
 * with its floor in the tower, Activate takes a life count, and InstantiationComplete pairs with
 * the InstantiationIsComplete flag. Requirements are ObjectiveItem entries, with remaining counts
 * held in a dictionary keyed by item.
 */
using Valdaro.Core;
using System.Collections.Generic;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public interface IObjectiveSession : IGameComponent
    {
        Objective Objective { get; }
        List<ILevel> Levels { get; }
        List<IPlatform> Platforms { get; }
        float ElapsedTime { get; }
        bool HasAllRequirementsFulfilled { get; }
        IObjectiveFailedData FailedData { get; }
        bool WasRevived { get; }
        bool WasRestarted { get; }
        int DeadPassengers { get; }
        IReviveData ReviveData { get; }
        string Id { get; }
        int RemainingLives { get; }
        Transform RootObject { get; set; }
        /// <summary>
        /// Values are integer counts per ObjectiveItem; since the dictionary itself is exposed,
        /// callers can alter those counts.
        /// </summary>
        Dictionary<ObjectiveItem, int> RemainingRequirements { get; }
        bool IsLastObjective { get; }
        bool IsDestroyed { get; }
        bool HasFixedMovement { get; }
        ObjectiveItem[] ActiveObjectiveItems { get; }
        ObjectiveItem[] CompletedObjectiveItems { get; }
        List<IPassenger> Arrivers { get; }
        bool IsBuilt { get; }
        float RootObjectOffset { get; }
        float Height { get; }
        bool IsCompleted { get; }
        List<ObjectiveItem> Requirements { get; }
        bool IsActiveAndRunning { get; }
        bool InstantiationIsComplete { get; }
        int PlatformPassengers { get; }

        void Refresh(float deltaTime, bool isCurrentObjective);
        void ConfirmArrivers(IEnumerable<IPassenger> undocked);
        void PassengerDied(IPassenger passenger);
        void CreateLevel(IPlatform left, IPlatform right, int levelInTower);
        void Activate(int lives);
        IPlatform FindHighestPlatformOfColor(IColorProfile profile);
        void PassengerSpawned(IPassenger passenger);
        /// <summary>
        /// Checks if there are enough passengers with correct profile/type to meet the objective.
        /// </summary>
        bool CanSpawnPassenger(ObjectiveItem objectiveItem);
        bool HasAnyActivePassenger();
        /// <summary>
        /// The params array lets callers pass zero or more lift passengers; with none given the
        /// array is empty rather than null.
        /// </summary>
        bool HasRequirementFulfilledForPassenger(IPassenger passenger, params IPassenger[] liftPassengers);
        void Hibernate();
        void SetRemainingLives(int remainingLives);
        void ShufflePlatforms();
        void InstantiationComplete();
    }
}
