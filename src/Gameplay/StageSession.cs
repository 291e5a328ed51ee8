/*
 * Runs one play-through of a stage. It queues the stage's objectives, turns them into
 * ObjectiveSession instances and keeps up to three alive at once: previous, current and a
 * pre-built pending one. It also owns the lift, the thrust and countdown budgets, temporary speed
 * changes and the score. A driver calls SetupNextObjective to advance, StartObjective to begin
 * play, then Refresh every frame. Time, countdown and lift only advance while the state is
 * Running, which Resume sets and Pause, FinishObjective, FinishStage, ObjectiveFailed and
 * OutroCompleted leave.
 */
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.User;
using Valdaro.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using Valdaro.Services;

namespace Valdaro.Gameplay
{
	[Serializable]
	public class StageSession : IStageSession, IGameComponent
	{
		/// <summary>
		/// Thrust budget in seconds, starting at the stage's ThrustAllowance. ConsumeThrust lowers
		/// it and clamps it at zero; Revive, Restart and AddThrustTime raise it.
		/// </summary>
		private float _remainingThrustTime;
		/// <summary>
		/// Objective countdown in seconds. SetupNextObjective resets it for time-limited
		/// objectives, and Refresh counts it down only when asked.
		/// </summary>
		private float _remainingTime;
		private SessionState _state;
        /// <summary>
        /// Objectives not yet turned into sessions. CreateSession dequeues from the front and
        /// CreateLift peeks at it.
        /// </summary>
        private readonly Queue<Objective> _objectives;
        private readonly Stage _stage;
		private readonly IGameCamera _camera;
	    /// <summary>
	    /// Reused on every Refresh to collect expired speed changes, which are removed only after
	    /// enumeration ends, since removing from SpeedChanges during the enumeration would throw.
	    /// </summary>
	    private readonly List<SpeedChange> _speedChangeBuffer = new List<SpeedChange>();

        private IObjectiveSession _currentSession;

	    private bool _isDestroyed;
	    private IValdaroSession _valdaroSession;
	    /// <summary>
	    /// Lift profile and upgrades staged by UpdateLift. CreateLift consumes them and clears
	    /// both.
	    /// </summary>
	    private ILiftProfile _pendingLiftProfile;
	    private ILiftUpgrade _pendingUpgrades;
		private IObjectPoolHandler _poolHandler;

		public StageSession(IValdaroSession valdaroSession,
		                    Stage stage,
		                    ILiftProfile liftProfile,
            				ILiftUpgrade uprades,
		                    IGameCamera camera, Objective lastPlayedObjective)
		{
			Constants = ContentManager.GameConstants;
			UserSettings = valdaroSession.UserSettings;
			ObjectiveSessions = new List<ObjectiveSession>();
			StageId = stage.Id;
			SpeedChanges = new List<SpeedChange>();
			Revives = new List<IReviveData>();
			_valdaroSession = valdaroSession;
			_stage = stage;
			_remainingThrustTime = stage.ThrustAllowance;

			int startIndex = 0;
			if (lastPlayedObjective != null)
			{
				// IndexOf gives -1 when lastPlayedObjective isn't in the list, and Skip treats a
				// negative count like zero, so play then starts from the first objective.
				startIndex = _stage.Objectives.IndexOf(lastPlayedObjective);
			}
			_objectives = new Queue<Objective>(_stage.Objectives.Skip(startIndex));
			// Nothing in Refresh advances until Resume sets Running.
			_state = SessionState.Paused;
			_camera = camera;

			// The lift is built right away. With no session yet, CreateLift places it using the
			// head of the objective queue.
			UpdateLift(liftProfile, uprades, true);
		}

		/// <summary>
		/// Only the stage is set here; the queue, collections and lift stay null, so members that
		/// touch them need the full constructor.
		/// </summary>
		public StageSession(Stage stage)
		{
			_stage = stage;
		}

        public IObjectiveSession PreviousObjective { get; private set; }
        public IObjectiveSession PendingObjective { get; private set; }
        public IObjectiveSession DelayedDestroyObjective { get; private set; }

	    public bool IsCompleted
        {
            // True only when the queue is empty, the current objective reports completion and no
            // pending session is left.
            get { return !_objectives.Any() && CurrentObjective.IsCompleted && PendingObjective == null; }
        }

		public bool IsPaused
		{
			get { return _state == SessionState.Paused; }
		}

        public bool IsInFirstObjective
        {
            get { return ObjectiveSessions.Count == 1; }
        }

		public float RemainingThrust
		{
			// Percentage of the allowance left; e.g. 5 of 20 seconds gives 25.
			get { return _remainingThrustTime / _stage.ThrustAllowance * 100f; }
		}

		public float RemainingTimeInSeconds
		{
			get { return _remainingTime; }
		}

		public float ElapsedTime { get; private set; }

		public int DeadPassengers
		{
			get { return ObjectiveSessions.Sum(o => o.DeadPassengers); }
		}

		public ILift Lift { get; private set; }

	    public IObjectiveSession CurrentObjective { get { return _currentSession; } }

        public bool IsRunning
		{
			get { return _state == SessionState.Running; }
		}

		public float SpeedMultiplier
		{
			// A fixed meters-per-second factor scaled by the camera's screen multiplier.
			get { return MetersPerSecond * ScreenMultiplier; }
		}

		public Stage Stage
		{
			get { return _stage; }
		}

		public int HighestFloorWithArrivers { get; private set; }

		public LiftConstants LiftConstants
		{
			get { return ContentManager.Lifts.Constants; }
		}

		public PassengerConstants PassengerConstants
		{
			get { return ContentManager.Passengers.Constants; }
		}

		public float ScreenMultiplier
		{
			get { return GameCamera.ScreenMultiplier; }
		}

		public SessionState State
		{
			get { return _state; }
		}

		public FoxBase CoroutineRunner
		{
			get { return GameManager.Instance; }
		}

        public float MetersPerSecond
	    {
            get { return 0.25950003f; }
	    }

        public float SpeedChangesMultiplier
		{
			// Each active change adds its fraction, so changes of 0.2 and -0.1 give 1.1; with none
			// the result is 1.
			get { return 1f + SpeedChanges.Sum(s => s.Change); }
		}

		public IGameCamera GameCamera
		{
			get { return _camera; }
		}

		public GameConstants Constants { get; private set; }

		public int PassengersDelivered
		{
			get { return ObjectiveSessions.Sum(s => s.PassengersDelivered); }
		}

		public List<PassengerSetup> UnlockedPassengers { get; set; }
		public List<PassengerVisuals> UnlockedPassengerVariations { get; set; }

		public event Action ThrustDepleted;
		public event Action TimeDepleted;

		private List<SpeedChange> SpeedChanges { get; set; }

		public IUserSettings UserSettings { get; private set; }

		private string LiftId
		{
			get { return Lift?.LiftId; }
		}

		private string StageId { get; set; }

	    public bool IsActive
	    {
			get { return _currentSession != null && !_isDestroyed; }
	    }

	    public int ReviveAttempts
	    {
		    get { return Revives.Count; }
	    }

	    private List<ObjectiveSession> ObjectiveSessions { get; set; }

		public IObjectPoolHandler PoolHandler
		{
			get { return _poolHandler ?? (_poolHandler = this.GetPoolHandler()); }
		}

		public List<IReviveData> Revives { get; set; }

		/// <summary>
		/// The newest session other than the pending one, i.e. the one being played, since a
		/// pending session is added after the session it follows.
		/// </summary>
		ObjectiveSession ObjectiveSession { get { return ObjectiveSessions.LastOrDefault(s => s != PendingObjective); } }

		/// <summary>
		/// The first call finds no pending session, so it creates and activates one and, if
		/// setupFollowing and it isn't the last, pre-builds a second as pending. Later calls
		/// activate the existing pending session and, under the same condition, create its
		/// successor as the new pending one; otherwise no session is created.
		/// </summary>
		public IObjectiveSession SetupNextObjective(bool setupFollowing, IUserStats userStats)
		{
		    PreviousObjective = ObjectiveSessions.Any() ? ObjectiveSession : null;

			//This order is especially important when setupFollowing is true AND we are in the last objective AND we are doing a revive/restart:
		    //When a revive happens, the objective pointer is on the currentObjective, because the pendingObjective was destroyed.
            //If it is not the last objective, a pending level will be created, and the objective that we were going to setup and activate (including follower)
            //will be put away (destroyed or bookmarked for later destruction, depending on settings)
		    IObjectiveSession intendedSession = PendingObjective;
			// Cleared first so that, when no follower is created, no stale pending session
			// outlives this activation.
			PendingObjective = null;
            if (intendedSession == null || (setupFollowing && !intendedSession.IsLastObjective))
            {
                ObjectiveSession nextUp = CreateSession(userStats.UnlockedPassengerTypes);
                if (intendedSession == null) { 
		        intendedSession = nextUp;
                if(setupFollowing && !intendedSession.IsLastObjective)
			    PendingObjective = CreateSession(userStats.UnlockedPassengerTypes);
	            }
                else
                    PendingObjective = nextUp;
            }

	        // Lives carry over from the objective being left. Only the first activation, with no
	        // current session, uses the new session's own count.
	        var livesRemaining = _currentSession != null ? _currentSession.RemainingLives : intendedSession.RemainingLives;
            _currentSession = intendedSession;
            intendedSession.Activate(livesRemaining);

            if (intendedSession.Objective.HasTimeLimit)
            {
				// Time-limited objectives reset the countdown to their difficulty-adjusted
				// MaxTime; other objectives keep the earlier value.
				_remainingTime = intendedSession.Objective.MaxTime.ApplyDifficulty(true);
            }

            return intendedSession;
		}

        /// <summary>
        /// Dequeue throws InvalidOperationException on an empty queue, so callers must have an
        /// objective left. The session is marked last when the queue is then empty. It is added to
        /// ObjectiveSessions so totals like PassengersDelivered include it.
        /// </summary>
        ObjectiveSession CreateSession(List<PassengerSetup> unlockedPassengers)
        {
            var next = _objectives.Dequeue();
            bool isLastSession = !_objectives.Any();

            //probably something went wrong here in earlier versions
			//this report is only for checking for now
	        if (next.LevelNumber == 1 && _valdaroSession != null && _valdaroSession.PreviousStage != null && _valdaroSession.PreviousStage.UnlockedPassengers == null)
	        {
		        if (global::Unity.Cloud.UserReporting.Plugin.UnityUserReporting.CurrentClient == null)
		        {
			        var client = new global::Unity.Cloud.UserReporting.Client.UserReportingClientConfiguration();
			        global::Unity.Cloud.UserReporting.Plugin.UnityUserReporting.Configure(client);
		        }

		        var passengers = unlockedPassengers.Select(up => up.ColorId + ":" + up.TypeId).Aggregate((a, b) => a + "\n" + b);
		        var reportString = $"Something is about to go wrong! PreviousStage.UnlockedPassengers is null. Stage {StageId}. Passengers:\n{passengers}";
		        global::Unity.Cloud.UserReporting.Plugin.UnityUserReporting.CurrentClient.LogEvent(global::Unity.Cloud.UserReporting.UserReportEventLevel.Error,reportString);
			}

			//in order to support a smoother transition when a new passenger type is introduced, we add the new passengers to the first level
	        var extraPassengers = next.LevelNumber == 1 && _valdaroSession.PreviousStage != null ? _valdaroSession.PreviousStage.UnlockedPassengers : Enumerable.Empty<PassengerSetup>();
			ObjectiveSession session = new ObjectiveSession(this, next, unlockedPassengers, isLastSession, extraPassengers);

			ObjectiveSessions.Add(session);
            return session;
        }

		public void Refresh(float deltaTime, bool refreshCountdown)
		{
			if (IsRunning)
			{
				// Elapsed time and the countdown only advance while running, so WaitForGameSeconds
				// waits and the countdown both freeze during pauses.
				ElapsedTime += deltaTime;
			    if (refreshCountdown)
			    {
			        _remainingTime -= deltaTime;
			        // Clamped so it never goes negative; e.g. 0.01 left with a 0.02 frame gives 0.
			        _remainingTime = Mathf.Clamp(_remainingTime, 0f, int.MaxValue);
			    }

		        if (ObjectiveSession.Objective.HasTimeLimit && _remainingTime <= 0f)
		        {
		            // Raised on every running refresh while a time-limited countdown sits at zero,
		            // not only once.
		            TimeDepleted.SafeInvoke();
		        }

				Lift.Refresh(deltaTime);
			}

            //Previous objective gets updated after the current so we can determine lender/borrower status easier
		    //We will not update counters, so the obstacles are definitive
            if (PreviousObjective != null && !PreviousObjective.IsDestroyed)
            {
                PreviousObjective.Refresh(deltaTime, false);
            }

		    // The current objective is refreshed on every call, even while paused, and is the only
		    // one whose counters update.
		    CurrentObjective.Refresh(deltaTime, true);

			_speedChangeBuffer.Clear();
			// Where is lazy, so Consume runs inside this loop and every speed change loses
			// deltaTime, even while paused; the expired ones go into the buffer.
			foreach (var sc in SpeedChanges.Where(sc => sc.Consume(deltaTime)))
			{
                _speedChangeBuffer.Add(sc);
			}
			// The lift is told about speed only when at least one change expired, and gets whether
			// any remain and the recomputed multiplier.
			if (_speedChangeBuffer.Count == 0) return;

		    foreach (var toRemove in _speedChangeBuffer)
		    {
				SpeedChanges.Remove(toRemove);
		    }

			Lift.HandleSpeedChanged(SpeedChanges.Count > 0, SpeedChangesMultiplier); 
		}

        public void ConfirmArrivers(IEnumerable<IPassenger> undocked, ILevel level)
		{
			// Keeps the highest floor ever reached by arrivers, which feeds FloorBonus.
			HighestFloorWithArrivers = Mathf.Max(HighestFloorWithArrivers, level.LevelInTower);
			// Confused passengers are left out of the confirmed arrivals.
			CurrentObjective.ConfirmArrivers(undocked.Where(a => a.IsConfused == false));
		}

		/// <summary>
		/// With createLiftNow false, the staged lift waits until CreateLift runs, e.g. from Revive.
		/// </summary>
		public void UpdateLift(ILiftProfile newLift, ILiftUpgrade upgrades, bool createLiftNow)
		{
			_pendingLiftProfile = newLift;
			_pendingUpgrades = upgrades;

			if (createLiftNow)
                CreateLift(null);
		}

		private bool HasPendingLiftChanges
		{
			get { return _pendingLiftProfile != null || _pendingUpgrades != null; }
		}

        public void CreateLift(IObjectiveSession objectiveSession = null)
		{
            // Without an explicit objective the lift is placed for the next queued one, so an
            // empty queue leaves nowhere to place it.
            if(objectiveSession == null && !_objectives.Any())
                return; //If the pending objective is null and there are no more levels, we are completing the game

			// With nothing staged, the existing lift is kept.
			if (!HasPendingLiftChanges) return;

			if (Lift != null)
			{
				Lift.Destroy();
				Lift = null;
			}

            // The lift's base height is the bottom of the game bounds plus the target objective's
            // BaseLevelOffset.
            Objective target = objectiveSession != null ? objectiveSession.Objective : _objectives.Peek();
            float levelOffset = target.BaseLevelOffset;

			Lift = new Lift(this,
							ContentManager.Lifts.Curves,
							_pendingLiftProfile,
                            _pendingUpgrades,
							_valdaroSession.GameBounds.yMin + levelOffset);

			// Cleared so later calls do nothing until UpdateLift stages new changes.
			_pendingLiftProfile = null;
			_pendingUpgrades = null;
		}

		public void PassengerDied(IPassenger passenger)
		{
			CurrentObjective.PassengerDied(passenger);
		}

		public void OutroCompleted(IGift gift, GiftPickupEventData eventData)
		{
			Lift.CompleteOutro();
			AwardedGift = gift;
			GiftWasDoubled = eventData.WasDoubled;
			// Done is neither Running nor Paused, so Refresh stops advancing and
			// WaitForGameRunning stops waiting.
			_state = SessionState.Done;
		}

		public void StartObjective(IObjectiveSession objectiveSession)
		{
		    objectiveSession.StartObjective(objectiveSession);
			// The objective starts first, then the lift is started for it.
			Lift.StartObjective(objectiveSession);
		}

		public void Pause()
		{
			_state = SessionState.Paused;
			CurrentObjective.Pause();
			Lift.Pause();
		}

		public void Resume()
		{
			_state = SessionState.Running;
			CurrentObjective.Resume();
            Lift.Resume();
		}

		public void FinishObjective(IObjectiveCompletedData data)
		{
			// Pausing first stops Refresh from advancing time and the countdown.
			_state = SessionState.Paused;
			CurrentObjective.FinishObjective(data);
			Lift.FinishObjective(data);
		}

		public void FinishStage(IStageCompletedData data)
		{
			CurrentObjective.FinishStage(data);
			_state = SessionState.Completed;
			Lift.FinishStage(data);
		}

		public void ObjectiveFailed(IObjectiveFailedData failedData)
		{
			// GameOver stops Refresh from advancing; Revive and Restart then read
			// CurrentObjective.FailedData.
			_state = SessionState.GameOver;
			CurrentObjective.ObjectiveFailed(failedData);
			Lift.ObjectiveFailed(failedData);
		}

		public void Destroy()
		{
			// Calls after the first return here; the lift goes first, then every objective session
			// still held.
			if (_isDestroyed) return;
			Lift?.Destroy();
            CurrentObjective?.Destroy(); 
			// Previous and delayed sessions may already have been destroyed by
			// DestroyPreviousIfNeeded, so IsDestroyed is checked.
			if (PreviousObjective != null && !PreviousObjective.IsDestroyed) PreviousObjective.Destroy();
            if (DelayedDestroyObjective != null && !DelayedDestroyObjective.IsDestroyed) DelayedDestroyObjective.Destroy();
			PendingObjective?.Destroy();
			_isDestroyed = true;
		}

		public void Revive(IReviveData data)
		{
			// Each revive is recorded; ReviveAttempts is this list's count.
			Revives.Add(data);
            switch (CurrentObjective.FailedData.Reason)
            {
				case FailReason.ThrustDepleted:
                    // Refills 10% of the stage allowance, e.g. 3 seconds for a 30-second
                    // allowance.
                    _remainingThrustTime += _stage.ThrustAllowance * 0.1f;
					break;
				case FailReason.TimeDepleted:
					// Time failures get extra seconds that depend on the revive method.
					_remainingTime += Constants.GetSecondsForReviveMethod(data.Method);
				    break;
            }
            // Only a staged profile triggers this: the old lift is disconnected, a new one is
            // built for the objective being played, and both the transfer data and new lift are
            // handed on through data.
            if (_pendingLiftProfile != null)
            {
                data.LiftTransferData = Lift.Disconnect();
                CreateLift(this.ObjectiveSession);
                data.NewLift = Lift;
            }
			
			// The lift is revived before the objective.
			Lift.Revive(data);
			CurrentObjective.Revive(data);
		}

		public void Restart()
		{
            // Thrust is refilled as in Revive, but a time failure adds no seconds here and no
            // revive is recorded.
            switch (CurrentObjective.FailedData.Reason)
            {
				case FailReason.ThrustDepleted:
					_remainingThrustTime += _stage.ThrustAllowance * 0.1f;
					break;
			}
            Lift.PrepareForNewObjective();
			Lift.Restart();
			CurrentObjective.Restart();
		}

		public void ConsumeThrust(float timeSpent)
		{
			_remainingThrustTime -= timeSpent;
			// Clamped at zero; ThrustDepleted is raised on every call that finds it at zero when
			// the stage has a thrust limit.
			_remainingThrustTime = Mathf.Clamp(_remainingThrustTime, 0f, int.MaxValue);

			if (Stage.HasThrustLimit && _remainingThrustTime <= 0f)
			{
				ThrustDepleted.SafeInvoke();
			}
		}

		public int CalcScoreForArrivers(int arrivalCount)
		{
			return arrivalCount * Constants.ScoreBonuses.PassengerDelivered;
		}

		public void DestroyPreviousIfNeeded(IObjectiveSession prevObjective)
		{
			// Only one hibernated objective is kept: the earlier one is destroyed when a new one
			// takes its place.
			if (Stage.KeepPreviousObjectiveAlive)
			{
                DelayedDestroyObjective?.Destroy();
                DelayedDestroyObjective = prevObjective;
                prevObjective.Hibernate();
			}
			else
			{
				prevObjective.Destroy();
			}
		}

		public IObjectiveSession GetPreviousObjective(IObjectiveSession session)
		{
            // Current maps to previous, pending maps to current, and any other session gives null.
            if(session == CurrentObjective)
                return PreviousObjective;

            return session == PendingObjective ? CurrentObjective : null;
		}

		public override string ToString()
		{
			return $"Session for stage {StageId}. Elasped time: {ElapsedTime:f0}";
		}

		public void SetRemainingTime(float remainingTime)
		{
			_remainingTime = remainingTime;
		}

		public void SetRemainingLives(int remainingLives)
		{
			CurrentObjective.SetRemainingLives(remainingLives);
		}

		public void AddThrustTime(float additionalTime)
		{
			// Added without a cap, so RemainingThrust can go above 100.
			_remainingThrustTime += additionalTime;
		}

		public int Score
		{
			get { return FloorBonus + TimeBonus + DeliveredPassengersBonus + DeadPassengersBonus; }
		}

		public int FloorBonus
		{
			get
			{
				// E.g. highest floor 5, HighestFloor bonus 100, elapsed 42.7 gives 500 + 1000 - 42
				// = 1458; each elapsed second costs one point.
				return (HighestFloorWithArrivers * Constants.ScoreBonuses.HighestFloor) + 1000 - Mathf.FloorToInt(ElapsedTime);
			}
		}

		public int TimeBonus
		{
			get { return Mathf.RoundToInt(RemainingTimeInSeconds); }
		}

		public int DeliveredPassengersBonus
		{
			get { return CalcScoreForArrivers(PassengersDelivered); }
		}

		public int DeadPassengersBonus
		{
			get
			{
                // Any death scores PassengerDied per dead passenger; only a run with no deaths
                // earns NoDeadBonus.
                return DeadPassengers > 0 ? DeadPassengers * Constants.ScoreBonuses.PassengerDied : Constants.ScoreBonuses.NoDeadBonus;
			}
		}

		public IGift AwardedGift { get; private set; }

		public bool GiftWasDoubled { get; private set; }

		public bool HasTimeLimit
		{
			get { return CurrentObjective != null && CurrentObjective.Objective.HasTimeLimit; }
		}

		public bool HasLifeLimit
		{
            get { return CurrentObjective != null && CurrentObjective.Objective.HasLifeLimit; }
		}

		public PickupHolder[] PickupHolders { get; set; }

	    public void HandleSpeedChange(IPickup pickup)
	    {
	        // A zero percentage adds nothing, and the lift isn't notified.
	        if (pickup.SpeedChangePercentage == 0) return;

			SpeedChanges.Add(new SpeedChange(pickup));
			Lift.HandleSpeedChanged(SpeedChanges.Count > 0, SpeedChangesMultiplier);
		}

	    /// <summary>
	    /// Zero while no session exists; otherwise the stage's percentage for the objective being
	    /// played.
	    /// </summary>
	    public float Progression => ObjectiveSession == null ? 0 : Stage.GetPercentageOfObjective(ObjectiveSession.Objective);
	}
}
