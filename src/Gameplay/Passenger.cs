/*
 * Drives one passenger through a state machine: on its platform it walks or runs to the lift,
 * queues behind others, reaches the lift and waits, boards and rides, then exits and walks away at
 * the destination, or dies. The owner calls one of three Refresh overloads each frame, for the
 * platform, for entering the lift and for leaving it, and each picks the state and moves the
 * visual. SetState notifies listeners and the visual before storing the new state. Wait and panic
 * times are stage clock stamps, cleared on unload and revive. Small records for saved and spawned
 * passengers follow.
 */
using System;
using System.Linq;
using Fox.Extensions;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay
{
    [Serializable]
    public class Passenger : PassengerData, IPassenger, IGameComponent
    {
        /// <summary>
        /// Stage time at Setup; ElapsedTime counts from it.
        /// </summary>
        float _spawnTime;

        PassengerState _state;

        float _startPos;

        /// <summary>
        /// This is the x position on the lift, where the passenger must stand to board. 
        /// </summary>
        float _endOfPlatform;

        int _passengerNumber;

        /// <summary>
        /// Null until the passenger has been waiting or queued for a full frame; ElapsedWaitTime
        /// reads 0 while null.
        /// </summary>
        float? _waitStartTime;
        IStageSession _session;
        bool _usePatience;

        ILift _assignedLift;

        float? _panicStartedAt;
        IPlatform _originalPlatform;
        float _arrivePos;

        /// <summary>
        /// Set on unload and cleared on load; IsConfused can only be true while it has a value.
        /// </summary>
        float? _unloadTime;
        float _halfWidth;
        IObjectiveSession _objectiveSession;

        public Passenger(IPassengerProfile profile, IPassengerType type) : base(profile, type)
        {
        }

        public float ElapsedTime => _session.ElapsedTime - _spawnTime;

        public bool IsSeated { get; set; }

        public bool IsWaiting => _state == PassengerState.Waiting;

        public string Name => $"{Profile.Id}-{_passengerNumber}";

        /// <summary>
        ///     True when the passenger is about to die.
        /// </summary>
        public bool IsAboutToDie
        {
            get
            {
                if (ElapsedWaitTime <= 0) return false;


                // True once remaining patience is inside the panic window. Example: Patience 10,
                // PanicTime 3 and 7 seconds waited give 0, so true.
                return (Patience - ElapsedWaitTime - _session.PassengerConstants.PanicTime) <= 0;
            }
        }

        public IPassengerVisual Visual { get; private set; }

        public bool HasTimedOut => _usePatience && ElapsedWaitTime >= Patience;

        public PassengerState State => _state;

        public float Movement => _startPos - Visual.Position.x;

        public float XPosition => Visual.Position.x;

        /// <summary>
        /// Confused means unloaded onto a platform whose colour profile differs from the
        /// passenger's own.
        /// </summary>
        public bool IsConfused => Platform != null && _unloadTime.HasValue && !Profile.Equals(Platform.ColorProfile);

        /// <summary>
        /// Dying, celebrating and walking away are the inactive states; ObjectiveSession counts
        /// only active passengers against instance limits.
        /// </summary>
        public bool IsInActiveState =>
            !IsDead && _state != PassengerState.Celebrating && _state != PassengerState.WalkingAway;

        public bool IsWaitingOrQueued => _state == PassengerState.Waiting || _state == PassengerState.Queued;

        public bool IsReadyToBoard => _assignedLift == null &&
                                      (_state == PassengerState.Waiting || _state == PassengerState.ReachedLift);

        public float ElapsedWaitTime => _waitStartTime.HasValue ? _session.ElapsedTime - _waitStartTime.Value : 0;

        public float ElapsedWaitPercent => ElapsedWaitTime / Patience;

        public IPlatform Platform { get; private set; }

        public bool IsBoarding => _state == PassengerState.PrepareForBoarding || _state == PassengerState.EnteringLift;

        public bool IsLoading => Visual.IsLoading;

        public float? InPanicSince => _panicStartedAt != null ? _session.ElapsedTime - _panicStartedAt : null;
        /// <summary>
        /// False until StartObjective supplies a session, so the platform Refresh does nothing
        /// before then.
        /// </summary>
        bool IsRunning => _objectiveSession != null && _objectiveSession.IsActiveAndRunning;

        float RemaingPatience => ElapsedWaitTime - Patience;

        public float Patience => (Profile.Patience * _session.CurrentObjective.Objective.PatienceFactor)
            .ApplyDifficulty(true);

        public bool IsDead => _state == PassengerState.Dying;

        public int SpawnNumber => _passengerNumber;

        public override string ToString()
        {
            return $"{Name}: {_state}";
        }

        public event Action<IPassenger> Died;

        public event Action<IPassenger, PassengerState, PassengerState> StateChanged;

        bool IsNextTo(IPassenger otherPassenger)
        {
            var thisWidth = Type.Width;
            var otherWidht = otherPassenger.Type.Width;

            // Two passengers touch when their centres are at most the sum of half widths apart.
            // Example: widths 1 and 2 give 1.5.
            var minDist = otherWidht / 2 + thisWidth / 2;

            var xDiff = Mathf.Abs(otherPassenger.XPosition - XPosition);
            return xDiff <= minDist;
        }

        void SetState(PassengerState newState)
        {
            if (_state == newState) return;

            // Listeners and the visual run before _state changes, so State still reads the old
            // value inside handlers; arguments go new state first, then old.
            StateChanged.SafeInvoke(this, newState, _state);
            Visual.StateChanged(newState, _state);
            _state = newState;
        }

        /// <summary>
        ///     Setups the Passenger
        /// </summary>
        /// <param name="passengerNumber"></param>
        /// <param name="session"> The state of a stage session </param>
        /// <param name="visual"> The visual representation of the passenger</param>
        /// <param name="endOfPlatform">At what x position does the passenger start heading for the lift</param>
        /// <param name="platform"></param>
        public void Setup(IPlatform platform, IStageSession session, IPassengerVisual visual, float endOfPlatform, int passengerNumber)
        {
            _halfWidth = Type.Width / 2;
            _session = session;
            _passengerNumber = passengerNumber;
            _spawnTime = session.ElapsedTime;

            Visual = visual;
            Platform = _originalPlatform = platform;

            _usePatience = _session.CurrentObjective.Objective.UsePatience;

            _startPos = visual.Position.x;
            _endOfPlatform = endOfPlatform;
            // Set directly, bypassing SetState, so no change event fires for the initial state.
            _state = PassengerState.Inactive;
        }

        /// <summary>
        ///     Refreses the passenger state
        /// </summary>
        /// <param name="deltaTime"></param>
        /// <param name="hasLiftDocked"></param>
        /// <param name="passengerInFront"></param>
        public void Refresh(float deltaTime, IPassenger passengerInFront, bool hasLiftDocked)
        {
            if (!IsRunning)
                return;

            // Captured before this frame's transition; the wait timer below starts only if the
            // passenger was already waiting or queued when the frame began.
            var hadStartedWaiting = IsWaitingOrQueued;

            var isNextToPassenger = passengerInFront != null && IsNextTo(passengerInFront);
            // Uses the absolute x so one check serves positions on either side of zero. Example: x
            // -5, half width 0.5 and end 4.5 give 4.5 <= 4.5, so at the end.
            var isAtEndOfPlatform = Mathf.Abs(Visual.Position.x) - _halfWidth <= _endOfPlatform;

            if (!IsWaiting)
            {
                // Queueing behind a waiting or queued passenger wins; reaching the end takes two
                // frames, ReachedLift first and Waiting on the next; a passenger preparing to
                // board keeps that state.
                if (isNextToPassenger && passengerInFront.IsWaitingOrQueued)
                    SetState(PassengerState.Queued);
                else if (isAtEndOfPlatform)
                    SetState(_state == PassengerState.ReachedLift ? PassengerState.Waiting : PassengerState.ReachedLift);
                else if (_state != PassengerState.PrepareForBoarding)
                    SetState(hasLiftDocked || _session.Constants.PassengersRunFromStart
                        ? PassengerState.Running
                        : PassengerState.Walking);
            }

            var isWaiting = IsWaitingOrQueued;

            // Trace: frame 1 sets ReachedLift, frame 2 sets Waiting but ReachedLift was not a
            // waiting state, frame 3 starts the timer.
            if (isWaiting && hadStartedWaiting && _waitStartTime == null)
            {
                Visual.WaitingStarted();
                _waitStartTime = _session.ElapsedTime;
            }

            // Passenger State can change in these methods
            switch (_state)
            {
                case PassengerState.PrepareForBoarding:
                    Visual.PrepareForBoarding(deltaTime, isAtEndOfPlatform);
                    break;
                case PassengerState.Walking:
                    Visual.Walk(deltaTime, isNextToPassenger ? passengerInFront : null);
                    break;
                case PassengerState.Running:
                    Visual.Run(deltaTime, isNextToPassenger ? passengerInFront : null);
                    break;
            }

            Visual.Refresh(deltaTime, _state, ElapsedWaitTime);
        }

        /// <summary>
        /// For passengers coming in the lift.
        /// </summary>
        /// <param name="deltaTime"></param>
        public void Refresh(float deltaTime)
        {
            // Once seated, or once the visual is gone, this refresh does nothing.
            if (IsSeated)
                return;
            if (Visual.IsDestroyed)
                return;

            Visual.Enter(deltaTime);

            if (Visual.HasArrivedAtSeat)
            {
                IsSeated = true;
                SetState(PassengerState.RidingLift);
            }
        }

        public void PrepareForBoarding(ILift lift)
        {
            _assignedLift = lift;
            SetState(PassengerState.PrepareForBoarding);
        }


        public void Refresh(float deltaTime, IPlatform platform)
        {
            if (Visual.IsDestroyed)
                return;

            var position = Mathf.Abs(Visual.Position.x);
            // Inside the platform's actual end the passenger is still exiting; beyond it, walking
            // away.
            var state = position < platform.ActualEndOfPlatform
                ? PassengerState.ExitingLift
                : PassengerState.WalkingAway;

            switch (state)
            {
                case PassengerState.ExitingLift:
                    Visual.Exit(deltaTime, platform);
                    break;
                case PassengerState.WalkingAway:
                    Visual.Leave(deltaTime, platform);
                    break;
            }

            // Set after the move, so it reflects the position read at the start of this call.
            SetState(state);
        }

        public void StartObjective(IObjectiveSession session)
        {
            _objectiveSession = session;
            Visual.StartObjective(session);
            SetState(PassengerState.Walking);
        }

        public void Pause()
        {
            Visual.Pause();
        }

        public void Resume()
        {
            Visual.Resume();
        }

        public void Revive(IReviveData data)
        {
            // A new lift replaces the assignment only when one existed.
            if (data != null && data.HasNewLift && _assignedLift != null)
                _assignedLift = data.NewLift;

            // Clearing both stamps makes patience count from zero on the next wait.
            _panicStartedAt = null;
            _waitStartTime = null;
            Visual.Revive(data);
        }

        public void Restart()
        {
            Visual.Restart();
        }

        public void FinishObjective(IObjectiveCompletedData data)
        {
            Visual.FinishObjective(data);
            // Passengers entering, riding or leaving a lift keep their state; everyone else
            // celebrates.
            if (_state == PassengerState.ExitingLift || _state == PassengerState.WalkingAway ||
                _state == PassengerState.EnteringLift || _state == PassengerState.RidingLift) return;
            SetState(PassengerState.Celebrating);
        }

        public void FinishStage(IStageCompletedData data)
        {
            Visual.FinishStage(data);
            if (_state == PassengerState.ExitingLift || _state == PassengerState.RidingLift ||
                _state == PassengerState.WalkingAway || _state == PassengerState.EnteringLift) return;
            SetState(PassengerState.Celebrating);
        }


        public void ObjectiveFailed(IObjectiveFailedData failedData)
        {
            Visual.ObjectiveFailed(failedData);
        }

        /// <summary>
        /// Aborts the boarding procedure.
        /// </summary>
        /// <param name="lift"></param>
        public void AbortBoarding(ILift lift)
        {
            _assignedLift = null;
            // Back to waiting with the wait stamp kept, so patience keeps running.
            SetState(PassengerState.Waiting);
        }

        public void UnsuccessfulBoarding(ILift lift)
        {
            // Unlike AbortBoarding, the state is left as it is.
            _assignedLift = null;
            Visual.UnsuccessfulBoarding(lift);
        }

        public void LoadOntoLift(ILift lift)
        {
            // The platform is told before the reference is cleared, so it can drop this passenger.
            if (Platform != null)
                Platform.PassengerLeft(this);

            Platform = null;
            // Clearing the unload stamp means a passenger on a lift is never confused.
            _unloadTime = null;
            SetState(PassengerState.EnteringLift);
            Visual.Load();
        }

        public void UnloadOntoPlatform(IPlatform platform, bool isForcedUnload)
        {
            IsSeated = false;
            // Arrival clears boarding, wait and panic data; the new unload stamp lets IsConfused
            // compare against this platform.
            _waitStartTime = null;
            _panicStartedAt = null; 
            _assignedLift = null;
            _unloadTime = _session.ElapsedTime;
            
            Platform = platform;
            platform.PassengerArrived(this, isForcedUnload);
            Visual.Unload(platform);
        }

        public void Kill()
        {
            // State is Dying before Died fires, so handlers already see IsDead as true.
            SetState(PassengerState.Dying);
            Visual.Kill();
            Died.SafeInvoke(this);
        }

        public void ClosePassengerDied(IPassenger dyingPassenger)
        {
            Visual.ClosePassengerDied(dyingPassenger);
        }


        public void ClosePassengerInPanic(IPassenger panicingPassenger)
        {
            Visual.ClosePassengerInPanic(panicingPassenger);
        }

        public void ReAttachToPlatform(IPlatform platform)
        {
            platform.ReAttach(this);
            Platform = platform;
            Visual.Transform.parent = platform.Transform;
            // Re-attached passengers celebrate rather than wait again.
            SetState(PassengerState.Celebrating);
        }

        public void TurnAndEnqueue(IPlatform platform)
        {
            Platform = platform;
            Visual.TurnAndEnqueue(platform);
            SetState(PassengerState.TurnAndEnqueue);
        }

        public void Panic()
        {
            _panicStartedAt = _session.ElapsedTime;
            Visual.Panic(RemaingPatience);
        }

        public void Destroy()
        {
            Visual.Destroy();
        }
    }

    public class PassengerSavedData
    {
        public PassengerSavedData(IStageSession session, IPassenger[] passengers)
        {
            Passengers = passengers;
            // Count and score are fixed at construction, while CorrectArrivers and
            // ConfusedArrivers are re-evaluated on every read.
            CorrectArriverCount = CorrectArrivers.Count();
            Score = session.CalcScoreForArrivers(CorrectArriverCount);
        }

        public int CorrectArriverCount { get; private set; }

        public IPassenger[] Passengers { get; private set; }

        public System.Collections.Generic.IEnumerable<IPassenger> CorrectArrivers =>
            Passengers.Where(p => !p.IsConfused);

        public System.Collections.Generic.IEnumerable<IPassenger> ConfusedArrivers =>
            Passengers.Where(p => p.IsConfused);

        public int Score { get; private set; }
    }

    public class PassengerSpawnedData
    {
        public PassengerSpawnedData(IStageSession session, IPassenger passenger, IPlatform platform, int number)
        {
            PassengerNumber = number;
            Passenger = passenger;
            Session = session;
            Platform = platform;
        }

        public IPassenger Passenger { get; private set; }

        public IStageSession Session { get; private set; }

        public IPlatform Platform { get; private set; }
        public int PassengerNumber { get; private set; }
    }
}
