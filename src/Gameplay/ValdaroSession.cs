/*
 * Runs one play-through of a queue of stages. It creates a StageSession per stage in queue order
 * and combines their scores, bonuses, deaths, time and revives into session-wide totals.
 * CreateNextStageSession is the only place that advances the queue and sets CurrentStage. Most
 * derived properties, including progression, unlock status and revive cost, read CurrentStage, so
 * they need at least one stage session to have been created. Stages passed in earlier runs are
 * kept, without tutorials, only to count toward tower progression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fox;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.User;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public class ValdaroSession : IValdaroSession
    {
        private readonly Queue<Stage> _stageQueue;
        private readonly int _sessionNumber;
        private readonly Stage[] _stages;
        private ILiftProfile _liftProfile;
        private ILiftUpgrade _upgrades;
        private Stage[] _stagesAlreadyPassed;
        private IUserStats _userStats;

        public ValdaroSession(IGameManager manager, IEnumerable<Stage> stagesToPlay, IEnumerable<Stage> stagesAlreadyPassed,
            ILiftProfile liftProfile, ILiftUpgrade uprades, IGameCamera camera, int sessionNumber)
        {
            GameCamera = camera;
            Constants = ContentManager.GameConstants;
            UserSettings = manager.Settings;
            GameBounds = manager.GameBounds;
            StageSessions = new List<StageSession>();
            _userStats = manager.UserStats;
            // Tutorial stages are dropped here so they never count as passed parts of the tower.
            _stagesAlreadyPassed = stagesAlreadyPassed.Where(s => !s.IsTutorial).ToArray();
            _stages = stagesToPlay.ToArray();
            _liftProfile = liftProfile;
            _upgrades = uprades;
            _stageQueue = new Queue<Stage>(_stages);
            _sessionNumber = sessionNumber;
        }

        /// <summary>
        /// Queue.Peek throws when no stages are left, so check HasMoreStages first.
        /// </summary>
        public Stage NextStage => _stageQueue.Peek();
        public IStageSession CurrentStage { get; private set; }
        public bool IsCompleted => !_stageQueue.Any();
        public float ProgressionInTower
        {
            get
            {
                // Every non-tutorial stage counts once, and Union removes any stage found in both
                // lists. For example, 4 such stages give a levelPart of 0.25.
                var stages = _stages.Union(_stagesAlreadyPassed).Where(s=>!s.IsTutorial).ToArray();
                var levelPart = 1f / stages.Length;
                // A completed current stage adds nothing here, because it is already counted among
                // the completed parts below.
                var progress = CurrentStage.IsCompleted ? 0 :  CurrentStage.Progression * levelPart;
                // With one earlier passed stage, one completed non-tutorial session, and a current
                // stage at 0.5 progression that is not completed: 2 × 0.25 + 0.5 × 0.25 = 0.625.
                var completedParts = _stagesAlreadyPassed.Length + Sessions.Count(s => !s.Stage.IsTutorial && s.IsCompleted);
                var gainedProgress = completedParts * levelPart;
                return progress + gainedProgress;
            }
        }

        public IStageSession PreviousStage { get; private set; }
        public float ElapsedTime => StageSessions.Sum(s => s.ElapsedTime);
        public Rect GameBounds { get; private set; }
        public IUserSettings UserSettings { get; private set; }
        public GameConstants Constants { get; private set; }
        public IGameCamera GameCamera { get; private set; }
        public LiftConstants LiftConstants => ContentManager.Lifts.Constants;
        public PassengerConstants PassengerConstants => ContentManager.Passengers.Constants;
        public FoxBase CoroutineRunner => GameManager.Instance;
        public bool HasMoreStages => _stageQueue.Any();
        public IEnumerable<IStageSession> CompletedSessions => StageSessions.Where(s => s.IsCompleted);
        public IEnumerable<IStageSession> Sessions => StageSessions;
        /// <summary>
        /// Reports the best single stage score, not a sum. The null check also avoids Max on an
        /// empty list, since CurrentStage is set only once a session exists.
        /// </summary>
        public int Score => CurrentStage == null ? 0 : StageSessions.Max(s => s.Score);
        public int CurrentReviveCost
        {
            get
            {
                var revivesInSession = StageSessions.Sum(s => s.ReviveAttempts);
                // Cost grows with revives across all stage sessions and needs the current
                // objective's FailedData to be set.
                return Constants.GetCostForRevive(this.CurrentStage.CurrentObjective.FailedData.Reason, revivesInSession);
            }
        }
        public bool CanReviveUsingCoins => true;

        public Dictionary<string, bool> StageUnlockStatus
        {
            get
            {
                // Starts from the user's saved unlocks for this run's stages. ToDictionary throws
                // if two stages share an Id.
                var dict = _stages.ToDictionary(k => k.Id, v => _userStats.HasUnlockedStage(v));
                foreach (var stageSession in Sessions)
                {
                    // Keys are always present because every stage session is created from a
                    // dequeued stage of _stages. Completing a stage unlocks it even if the stats
                    // do not.
                    dict[stageSession.Stage.Id] |= stageSession.IsCompleted;
                }
                var next = _stageQueue.Any() ? _stageQueue.Peek() : null;
                // The next queued stage opens once the current stage is completed.
                if (next != null && CurrentStage.IsCompleted)
                {
                    dict[next.Id] = true;
                }

                // The stage being played always counts as unlocked.
                dict[CurrentStage.Stage.Id] = true;
                return dict;
            }
        }

        public int DeadPassengers => StageSessions.Sum(s => s.DeadPassengers);
        
        public int FloorBonus => StageSessions.Sum(s=>s.FloorBonus);
        public int TimeBonus => StageSessions.Sum(s => s.TimeBonus);
        public int DeliveredPassengersBonus => StageSessions.Sum(s=>s.DeliveredPassengersBonus);
        public int DeadPassengersBonus => StageSessions.Sum(s=>s.DeadPassengersBonus);
        private int TotalNumberOfLevels => _stages.Sum(s=>s.FloorCount);
        private List<StageSession> StageSessions { get; set; }

        public override string ToString()
        {
            return $"Session {_sessionNumber}. Elapsed time: {ElapsedTime:f0}. Progression: {ProgressionInTower:f2}";
        }

        public void SetLiftProfile(ILiftProfile newLift, ILiftUpgrade upgrades)
        {
            _liftProfile = newLift;
            _upgrades = upgrades;
            // Only the current stage session gets the new lift. Later sessions pick it up from the
            // stored fields when they are created.
            CurrentStage.UpdateLift(newLift, upgrades, false);
        }

        public bool CanReviveUsingMethod(ReviveMethod method, FailReason failReason)
        {
            switch (method)
            {
                case ReviveMethod.WatchedAd:
                    return CanReviveUsingAds(failReason);
                case ReviveMethod.UseCoins:
                    return CanReviveUsingCoins;
            }

            // Any other method is never allowed.
            return false;
        }

        public bool CanReviveUsingAds(FailReason reason)
        {
            // Ad revives are counted per fail reason across all stage sessions, so each reason has
            // its own allowance up to MaxRevivesUsingAds.
            return StageSessions.Sum(s => s.Revives.Count(r => r.Method == ReviveMethod.WatchedAd && r.FailReason == reason)) < Constants.MaxRevivesUsingAds;
        }

        public IStageSession CreateNextStageSession(Objective lastPlayedObjective)
        {
            // Dequeue throws on an empty queue, and removing the stage here is what makes
            // IsCompleted and HasMoreStages change.
            var newStageSession = new StageSession(this, _stageQueue.Dequeue(), _liftProfile, _upgrades, GameCamera, lastPlayedObjective);
            StageSessions.Add(newStageSession);
            // The old current stage must be saved as PreviousStage before CurrentStage is
            // replaced, or it would be lost.
            PreviousStage = CurrentStage;
            CurrentStage = newStageSession;
            return newStageSession;
        }
    }
}
