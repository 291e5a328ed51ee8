/*
 * Tracks one objective of a stage across its attempts. Each attempt is an ObjectiveSessionData
 * record in _sessions, and the newest record, _activeSession, holds the lives, deaths, arrivers,
 * spawned passengers, timing and failure data that most properties read. Lifecycle calls from the
 * stage, such as StartObjective, Revive, Restart, FinishObjective, ObjectiveFailed and Destroy,
 * update the active record and then forward to every level in Levels. Restart appends a fresh
 * record, so per-attempt values reset while PassengersDelivered and WasRestarted look over all
 * records. Requirements come from the Objective itself or, in generated mode, from a list carried
 * from record to record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Gameplay
{
    [Serializable]
    public class ObjectiveSession : IObjectiveSession, IGameComponent
    {
        /// <summary>
        /// One record per attempt, only ever appended; after Setup the last entry is the same
        /// object as _activeSession.
        /// </summary>
        readonly List<ObjectiveSessionData> _sessions = new List<ObjectiveSessionData>();
        bool _isDestroyed;
        IStageSession _session;

        /// <summary>
        /// Current attempt's record; most properties use it without a null check, so they rely on
        /// the constructor having run Setup.
        /// </summary>
        ObjectiveSessionData _activeSession;

        /// <summary>
        /// Cleared by Hibernate and combined with the stage's running flag in IsActiveAndRunning.
        /// </summary>
        bool _isActiveObjective;

        #region Public properties

        /// <summary>
        /// Maps each requirement to what is still missing, counted against the current attempt's
        /// arrivers only.
        /// </summary>
        public Dictionary<ObjectiveItem, int> RemainingRequirements => Requirements
            .ToDictionary(k => k, item => item.Remaining(_activeSession.Arrivers));

        public string Id => Objective.Id;

        /// <summary>
        /// Example: 5 lives and 2 dead passengers give 3.
        /// </summary>
        public int RemainingLives => _activeSession.NumberOfLives - _activeSession.DeadPassengers;

        public int DeadPassengers => _activeSession.DeadPassengers;

        public Transform RootObject { get; set; }

        public bool IsDestroyed => _isDestroyed;

        public bool InstantiationIsComplete => _activeSession != null && _activeSession.InstantiationIsComplete;

        public bool IsLastObjective { get; private set; }

        public bool HasFixedMovement => Objective.FixedTransitionMovement > 0;

        #endregion

        public ObjectiveSession(IStageSession session, Objective objective, List<PassengerSetup> allPassengers,
            bool isLast, IEnumerable<PassengerSetup> recentlyUnlocked)
        {
            Objective = objective;
            _session = session;
            _isActiveObjective = true;

            Levels = new List<ILevel>();
            IsLastObjective = isLast;

            // Setup must run before the generation step below, because the generated list is
            // stored on the record it creates.
            Setup(session, objective);


            // Generated requirements are made once, on the first record; a restart's fresh record
            // takes them over in Setup.
            if (objective.GenerationMode == ObjectiveRequirementMode.Generated)
                _activeSession.GeneratedRequirements =
                    Objective.GenerateObjectiveRequirements(allPassengers, recentlyUnlocked);
        }

        public Objective Objective { get; private set; }

        public List<ILevel> Levels { get; private set; }

        /// <summary>
        /// Builds a new list on every read by flattening each level's platforms.
        /// </summary>
        public List<IPlatform> Platforms => Levels.SelectMany(l => l.Platforms).ToList();

        public int PlatformPassengers => Levels.Sum(l => l.Passengers.Count());

        public float ElapsedTime
        {
            get
            {
                if (!_activeSession.StartTime.HasValue)
                    return 0;

                // Once FinishObjective or FinishStage stamps an end time the value is frozen at
                // end minus start; until then it follows the stage clock. Example: start 12 and
                // stage clock 20 give 8.
                return _activeSession.EndTime.HasValue
                    ? (_activeSession.EndTime.Value - _activeSession.StartTime).Value
                    : (_session.ElapsedTime - _activeSession.StartTime).Value;
            }
        }

        public bool HasAllRequirementsFulfilled => Requirements.All(o => o.IsFulfilled(_activeSession.Arrivers));


        public IObjectiveFailedData FailedData => _activeSession.FailedData;

        public bool WasRevived => _activeSession.RevivedAt != null;

        public IReviveData ReviveData => _activeSession.ReviveData;

        public bool WasRestarted => _sessions.Count > 1;

        /// <summary>
        /// Sums arrivers over every attempt, including ones abandoned by a restart, whereas
        /// Arrivers holds the current attempt only.
        /// </summary>
        public int PassengersDelivered => _sessions.Sum(s => s.Arrivers.Count);

        public ObjectiveItem[] ActiveObjectiveItems => Requirements.Where(o => !o.IsFulfilled(_activeSession.Arrivers))
            .ToArray();

        public ObjectiveItem[] CompletedObjectiveItems => Requirements.Where(o => o.IsFulfilled(_activeSession.Arrivers))
            .ToArray();

        public List<IPassenger> Arrivers => _activeSession.Arrivers;

        public bool IsBuilt => RootObject != null;

        /// <summary>
        /// Reads the root transform directly, so IsBuilt must be true first.
        /// </summary>
        public float RootObjectOffset => RootObject.position.y;

        public float Height => Objective.NumberOfFloors * ContentManager.Stages.Constants.LevelHeight;


        public bool IsCompleted => HasAllRequirementsFulfilled || (_activeSession != null && _activeSession.IsCompleted);

        public List<ObjectiveItem> Requirements
        {
            get
            {
                // Static objectives read the content's own list and generated ones the list on the
                // active record; any other mode throws.
                switch (Objective.GenerationMode)
                {
                    case ObjectiveRequirementMode.Static:
                        return Objective.Requirements;
                    case ObjectiveRequirementMode.Generated:
                        return _activeSession.GeneratedRequirements;
                }

                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Passenger.Refresh returns early while the session it was started with reports false
        /// here.
        /// </summary>
        public bool IsActiveAndRunning => _session.IsRunning && _isActiveObjective;

        /// <summary>
        ///     Setups the objective session
        /// </summary>
        /// <param name="session"> State data for the currently running stage</param>
        /// <param name="objective"> The state data for the objective running on the stage</param>
        void Setup(IStageSession session, Objective objective)
        {
            // The new record inherits the previous record's generated requirements, so a restart
            // keeps the same generated goals; on the first call _activeSession is still null and
            // nothing is copied.
            _sessions.Add(new ObjectiveSessionData(session, objective) { GeneratedRequirements = _activeSession?.GeneratedRequirements });
            _activeSession = _sessions.Last();
            _isDestroyed = false;

            // During construction Levels is still empty; on a restart each level gets the new
            // record's revive data before Level.Restart runs.
            foreach (var level in Levels)
                level.Revive(ReviveData);
        }

        public void Refresh(float deltaTime, bool isCurrentObjective)
        {
            foreach (var level in Levels)
                level.Refresh(deltaTime, isCurrentObjective);
        }

        public void CreateLevel(IPlatform left, IPlatform right, int levelInTower)
        {
            Levels.Add(new Level(_session, left, right, levelInTower));
        }


        /// <summary>
        ///     Acitvates all the levels of the session
        /// </summary>
        public void Activate(int lives)
        {
            // Stores the count as given, without adding deaths already recorded as
            // SetRemainingLives does.
            _activeSession.NumberOfLives = lives;
            foreach (var level in Levels)
                level.Activate();
        }

        public IPlatform FindHighestPlatformOfColor(IColorProfile profile)
        {
            // Picks the platform with the highest Level value that has the colour, or null when
            // none has it.
            return Levels.SelectMany(l => l.Platforms)
                .Where(l => l.HasColorPresent(profile))
                .OrderByDescending(p => p.Level)
                .FirstOrDefault();
        }

        /// <summary>
        ///     Registers the passenger for the current objective
        /// </summary>
        /// <param name="passenger"> The passenger to register </param>
        public void PassengerSpawned(IPassenger passenger)
        {
            _activeSession.SpawnedPassengers.Add(passenger);
        }

        public bool CanSpawnPassenger(ObjectiveItem objectiveItem)
        {
            if (!objectiveItem.HasInstanceLimit) return true;

            var numberOfSpawnedPassengers = CountActivePassengersOfType(
                objectiveItem.PassengerColorId,
                objectiveItem.PassengerTypeId);

            // Example: MaxActiveInstances 2 with two matching passengers still active gives false;
            // once one dies, celebrates or walks away it drops out of the count.
            return numberOfSpawnedPassengers < objectiveItem.MaxActiveInstances;
        }

        public bool HasAnyActivePassenger()
        {
            return _activeSession.SpawnedPassengers.Any(p => p.IsInActiveState);
        }

        /// <summary>
        ///     Confirms that the given passengers has did arrive.
        /// </summary>
        /// <param name="undocked"></param>
        public void ConfirmArrivers(IEnumerable<IPassenger> undocked)
        {
            // Appended as given; repeated passengers are not filtered out.
            _activeSession.Arrivers.AddRange(undocked);
        }

        /// <summary>
        /// A passenger died
        /// </summary>
        /// <param name="passenger"></param>
        public void PassengerDied(IPassenger passenger)
        {
            _activeSession.DeadPassengers++;
        }

        public void SetRemainingLives(int remainingLives)
        {
            // Stores deaths plus the capped amount so RemainingLives, which subtracts deaths,
            // returns the capped value. Example: remaining 5, MaximumDeathCount 3 and 2 dead give
            // NumberOfLives 5 and RemainingLives 3.
            _activeSession.NumberOfLives = Mathf.Min(remainingLives, Objective.MaximumDeathCount) +
                                           _activeSession.DeadPassengers;
        }

        public void ShufflePlatforms()
        {
            // A static objective's counts are the content's own, kept for its next play: its colours are dealt again
            // with them.
            if (Objective.GenerationMode == ObjectiveRequirementMode.Generated)
            {
                Objective.RandomizePlatformColors(Requirements);
            }
        }

        /// <summary>
        ///     Counts the number of passenger the objective has for the given passenger profile
        /// </summary>
        /// <param name="profileId">The passenger profile</param>
        /// <param name="typeId"></param>
        /// <returns>The number of passengers for the given profile</returns>
        int CountActivePassengersOfType(string profileId, string typeId)
        {
            var count = 0;
            foreach (var passenger in _activeSession.SpawnedPassengers)
                if (passenger.Profile.Id == profileId &&
                    passenger.Type.Id == typeId &&
                    passenger.IsInActiveState)
                    count++;

            return count;
        }

        public bool HasRequirementFulfilledForPassenger(IPassenger passenger, params IPassenger[] liftPassengers)
        {
            // Union merges lift passengers with arrivers and drops duplicates, so a passenger in
            // both is counted once.
            var passengersAndArrivers = liftPassengers.Union(_activeSession.Arrivers).ToList();

            // Only requirements matching the passenger's colour and type are checked; if none
            // match, All returns true.
            return Requirements
                .Where(r => r.PassengerColorId == passenger.Profile.Id && r.PassengerTypeId == passenger.Type.Id)
                .All(o => o.IsFulfilled(passengersAndArrivers));
        }

        public void Hibernate()
        {
            // Makes IsActiveAndRunning false even while the stage keeps running.
            _isActiveObjective = false;
            foreach (var platform in Platforms)
                platform.Hibernate();
        }

        public void StartObjective(IObjectiveSession session)
        {
            _activeSession.StartTime = _session.ElapsedTime;
            foreach (var level in Levels)
                level.StartObjective(session);
        }

        public void Pause()
        {
            foreach (var level in Levels)
                level.Pause();
        }

        public void Resume()
        {
            foreach (var level in Levels)
                level.Resume();
        }

        public void Revive(IReviveData data)
        {
            // Extra lives are granted only when the failure was too many deaths; FailedData must
            // already be set by ObjectiveFailed.
            var extraLives = FailedData.Reason == FailReason.TooManyDead
                ? _session.Constants.GetLivesForReviveMethod(data.Method, Objective)
                : 0;

            _activeSession.Revive(extraLives, data);
            foreach (var level in Levels)
                level.Revive(data);
        }

        public void Restart()
        {
            // Setup appends the new record first, so the restart time below lands on the new
            // attempt.
            Setup(_session, Objective);
            _activeSession.RestartedAt = _session.ElapsedTime;

            foreach (var level in Levels)
                level.Restart();
        }

        public void FinishObjective(IObjectiveCompletedData data)
        {
            _activeSession.EndTime = _session.ElapsedTime;

            foreach (var level in Levels)
                level.FinishObjective(data);
        }

        public void FinishStage(IStageCompletedData data)
        {
            // Same end stamp as FinishObjective, so ElapsedTime stops here too.
            _activeSession.EndTime = _session.ElapsedTime;

            foreach (var level in Levels)
                level.FinishStage(data);
        }

        public void ObjectiveFailed(IObjectiveFailedData failedData)
        {
            _activeSession.FailedData = failedData;
            foreach (var level in Levels)
                level.ObjectiveFailed(failedData);
        }

        public void Destroy()
        {
            foreach (var level in Levels)
                level.Destroy();

            // Levels are torn down first; RootObject must be set before this is called.
            UnityEngine.Object.Destroy(RootObject.gameObject);
            _isDestroyed = true;
        }

        public void InstantiationComplete()
        {
            _activeSession.InstantiationIsComplete = true;
        }

        public override string ToString()
        {
            return $"Session for objective {Objective}. Elapsed time: {ElapsedTime}";
        }
    }
}
