/*
 * Simulates one player-driven lift and the passengers it carries. Per-frame input calls (GoUp,
 * GoDown, HandleNoInput, Dock) write movement state into a LiftSession and then move the visual.
 * Move blends thrust curves, gravity and screen-edge limiting into a displacement, and any
 * movement input ends a dock. Passengers board in batches through a coroutine that reserves
 * capacity, waits for earlier batches, then loads one per boarding interval while docked.
 * Game-flow methods forward to the visual and to each passenger, and Disconnect hands the session
 * out so Revive can adopt it again.
 */
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using static Valdaro.Core.LiftMovement;

namespace Valdaro.Gameplay
{
    public class Lift : ILift, IGameComponent
    {
        /// <summary>
        /// Both counts are added directly: CapacityUpgrades raise Capacity, and SpeedUpgrades raise
        /// speed, acceleration and deceleration by the same amount.
        /// </summary>
        private readonly Core.ILiftUpgrade _upgrades;

        /// <summary>
        /// GoUp sets this to MaxSpeed, and GoDown sets it to -MaxSpeed, or to 0 during the outro.
        /// Thrust lerps from SpeedAtChange toward it.
        /// </summary>
        public float TargetSpeed { get; private set; }

        public float YPosition => Visual.Transform.position.y;

        /// <summary>
        /// After Load, this is the box around the lift and its riders, and Move keeps it following
        /// the lift. With no passengers it is the visual's own bounds.
        /// </summary>
        public Bounds Bounds => LiftSession.LoadedBounds ?? Visual.Bounds;

        public Visuals.ILiftVisual Visual { get; private set; }

        /// <summary>
        /// Net vertical speed. After Move it is thrust minus gravity, which is 0 on limited frames
        /// because ResetMovements zeroes both. While docking it is the position change per second,
        /// and it is 0 once docked.
        /// </summary>
        public float Speed { get; private set; }

        /// <summary>
        /// True while the lift is pressed against the top or bottom of the view. Move then drives
        /// it by LimitSpeed instead of thrust and gravity.
        /// </summary>
        public bool IsLimited { get; private set; }

        public string LiftId => Profile.Id;

        /// <summary>
        /// All movement, docking and passenger state lives in this session so it can move between
        /// lifts. Revive replaces it and Disconnect nulls it.
        /// </summary>
        private LiftSession _liftSession;
        private IStageSession _stageSession;
        public bool IsDocked => LiftSession.DockedLevel != null;

        /// <summary>
        /// Docking is in progress exactly while a start position is stored.
        /// </summary>
        public bool IsDocking => LiftSession.DockingStartPos != null;

        /// <summary>
        /// Unlike LoadPassengersAsync, this ignores load reserved by pending boarding batches.
        /// </summary>
        public bool HasAnyRoom => Capacity - CurrentLoad > 0;

        public List<IPassenger> Passengers => _liftSession.Passengers;

        public Core.ILiftProfile Profile { get; private set; }

        /// <summary>
        /// True when not docked, or when docked with no passenger still loading; an empty passenger
        /// list also gives true.
        /// </summary>
        public bool CanUndock
        {
            get
            {
                if (!IsDocked)
                    return true;

                foreach (IPassenger item in Passengers)
                 	if (item.IsLoading)
                        return false;
        
                return true;
            }
        }

        public int Capacity => Profile.Capacity + _upgrades.CapacityUpgrades;

        /// <summary>
        /// Only speed is scaled by the session multiplier, for example (3 + 1) × 1.5 = 6.
        /// Acceleration and deceleration below are not scaled.
        /// </summary>
        public float TotalSpeed => (Profile.Speed + _upgrades.SpeedUpgrades) * LiftSession.Session.SpeedChangesMultiplier;

        public float TotalAcceleration => Profile.Acceleration + _upgrades.SpeedUpgrades;

        public float TotalDecceleration => Profile.Decceleration + _upgrades.SpeedUpgrades;

        public bool IsMovingIntoPosition => Visual.IsMovingIntoPosition;

        public bool IsHidden => !Visual.GameObject.activeSelf;

        /// <summary>
        /// Sums passenger weights rather than counting passengers, and is recomputed on every read.
        /// </summary>
        public int CurrentLoad
        {
            get
            {
                int load = 0;
                foreach (IPassenger passenger in Passengers)
                    load += passenger.Type.Weight;
                return load;
            }
        }

        public ILevel DockedLevel => LiftSession.DockedLevel;

        /// <summary>
        /// Recomputed from the camera view on every read, so camera changes take effect at once.
        /// </summary>
        private float YMaxPosition => LiftSession.Session.GameCamera.CalcViewBounds(Objective.CameraSizeOffset).yMax;

        private float YMinPosition => LiftSession.Session.GameCamera.CalcViewBounds(Objective.CameraSizeOffset).yMin;

        /// <summary>
        /// For example, TotalSpeed 6 with MaxSpeedLevel 10 gives 0.6 × Constants.MaxSpeed. Any
        /// total at or above the level gives the full constant, and a negative total gives 0.
        /// </summary>
        private float MaxSpeed
        {
            get
            {
                float speedProgressClamped = Mathf.Clamp01(TotalSpeed / LiftSession.Session.LiftConstants.MaxSpeedLevel);
                return Constants.MaxSpeed * speedProgressClamped;
            }
        }

        private Core.LiftConstants Constants => LiftSession.Session.LiftConstants;

        /// <summary>
        /// Zero during the outro, so the clamp in Move holds gravity at 0 and the lift does not
        /// sink.
        /// </summary>
        private float MaxGravity => LiftSession.IsInOutro ? 0f : Constants.MaxGravity;

        private Core.Objective Objective => LiftSession.Session.CurrentObjective?.Objective;

        public LiftSession LiftSession => _liftSession;

        public event Action<ILift, ILevel> DockingStarted;
        public event Action<ILift, ILevel> DockingAborted;
        public event Action<ILift, ILevel> Docked;
        public event Action<ILift, ILevel> Undocked;

        /// <summary>
        /// The session is built before SetProfile because the visual's Setup receives this lift.
        /// </summary>
        public Lift(IStageSession stageSession, Core.LiftMovement curves, Core.ILiftProfile profile, Core.ILiftUpgrade upgrades, float yPos)
        {
            _liftSession = new LiftSession(stageSession.LiftConstants, curves, stageSession);
            _upgrades = upgrades;
            _stageSession = stageSession;

            SetProfile(profile, yPos, stageSession);
        }

        /// <summary>
        /// Instantiates the profile's prefab at x = 0 and the given height, then takes its
        /// ILiftVisual from the new object's transform.
        /// </summary>
        private void SetProfile(Core.ILiftProfile profile, float yPos, IStageSession stageSession)
        {
            Profile = profile;
            GameObject visualObject = UnityEngine.Object.Instantiate(profile.Visual, new Vector3(0, yPos, 0), Quaternion.identity);
            Visual = visualObject.transform.GetInterface<Visuals.ILiftVisual>();
            Visual.Setup(this, stageSession);
        }

        /// <summary>
        /// Shared step at the end of GoUp, GoDown and HandleNoInput. Any movement undocks, raising
        /// Undocked, or cancels a docking in progress, raising DockingAborted.
        /// </summary>
        private void Move(float deltaTime)
        {
            if (IsDocked)
                Undock();
            else if (IsDocking)
                AbortDocking();

            // Counts as upward if thrusting up, or if last frame's net speed was positive.
            bool goingUp = LiftSession.State == MoveState.UpThrust || Speed > 0;

            float loweredYPosLimit = YMinPosition + LiftSession.LowerMargin;
            float raisedYPosLimit = YMaxPosition - LiftSession.UpperMargin;
            // The upper test compares against raisedYPosLimit minus the visual's height. The upper
            // limit applies only while the session is running; the lower limit always applies.
            bool hitRaisedLimit = YPosition >= raisedYPosLimit - Visual.Height && goingUp;
            bool hitLoweredLimit = YPosition <= loweredYPosLimit && !goingUp;
            IsLimited = (LiftSession.Session.IsRunning && hitRaisedLimit) || hitLoweredLimit;
            switch (LiftSession.State)
            {
                case MoveState.DownThrust:
                case MoveState.UpThrust:

                    // Progress along the thrust curve. For example, acceleration 2, hold time 0.5
                    // and AccelerationMaxTime 2 give 0.5. It is not clamped here.
                    float speedPercentage = TotalAcceleration * LiftSession.ActionDuration;
                    speedPercentage /= Constants.AccelerationMaxTime;

                    AnimationCurve thrustCurve = LiftSession.State == MoveState.UpThrust ? LiftSession.Curves.ThrustUp : LiftSession.Curves.ThrustDown;

                    // LastGravity changes only in the post states, so during thrust gravity decays
                    // from whatever it was when the thrust began.
                    LiftSession.Gravity = LiftSession.Curves.GravityFalloff.Evaluate(LiftSession.ActionDuration) * LiftSession.LastGravity;
                    // LastThrustSpeed is stored so the post-thrust falloff starts from the final
                    // thrust speed.
                    LiftSession.ThrustSpeed = LiftSession.LastThrustSpeed = Mathf.Lerp(LiftSession.SpeedAtChange, TargetSpeed, thrustCurve.Evaluate(speedPercentage));
                    break;
                case MoveState.PostUpThrust:
                case MoveState.PostDownThrust:
                    // Time since input stopped, scaled by deceleration, indexes the falloff curve.
                    float gravityTimePercentage = TotalDecceleration * LiftSession.FreeFallTime / Constants.DeccelerationMaxTime;
                    AnimationCurve thrustFallOff = LiftSession.State == MoveState.PostDownThrust ? LiftSession.Curves.ThrustDownFalloff : LiftSession.Curves.ThrustUpFalloff;
                    LiftSession.ThrustSpeed = thrustFallOff.Evaluate(gravityTimePercentage) * LiftSession.LastThrustSpeed;

                    // After a down thrust, gravity rises as the remaining thrust fades. After an
                    // up thrust it grows with the square of free-fall time: 0.5 s gives 0.25 ×
                    // Gravity. Both are then clamped to [0, MaxGravity].
                    if (LiftSession.State == MoveState.PostDownThrust)
                        LiftSession.Gravity = MaxGravity - Mathf.Abs(LiftSession.ThrustSpeed);
                    else
                        LiftSession.Gravity = (LiftSession.FreeFallTime * LiftSession.FreeFallTime) * Constants.Gravity;

                    LiftSession.Gravity = Mathf.Clamp(LiftSession.Gravity, 0, MaxGravity);
                    LiftSession.LastGravity = LiftSession.Gravity;
                    break;
            }

            if (IsLimited)
            {
                // Entry speed is captured once on the first limited frame and cleared when the
                // limit ends.
                if (LiftSession.SpeedOnLimitStart == null)
                    LiftSession.SpeedOnLimitStart = Speed;

                LiftSession.LimitTime += deltaTime;
                float limitScalar = LiftSession.Curves.ScreenLimitCurve.Evaluate(LiftSession.LimitTime * Constants.LimitSpeedMultiplier);

                // A negative scalar reverses direction. Below the lower limit it is scaled by
                // distance over LimitSpeedRefDistance, so the push fades near the edge: 0.5 below
                // with a reference of 2 scales it by 0.25.
                if (limitScalar < 0)
                {
                    if (YPosition < loweredYPosLimit)
                    {
                        float distanceToBottom = loweredYPosLimit - YPosition;
                        float clampedDistance = Mathf.Clamp01(distanceToBottom / Constants.LimitSpeedRefDistance);
                        limitScalar *= clampedDistance;
                    }
                }

                LiftSession.LimitSpeed = limitScalar * (float)LiftSession.SpeedOnLimitStart;

                // Zeroing thrust and gravity means leaving the limit restarts movement from rest.
                ResetMovements();
            }
            else
            {
                LiftSession.SpeedOnLimitStart = null;
                LiftSession.LimitTime = 0;
                LiftSession.LimitSpeed = Speed;
            }

            if (!IsLimited)
            {
                // Thrust and gravity are applied as two separate moves, both scaled by the
                // session's DeltaTime that the caller just set.
                Visual.Move(LiftSession.DeltaTime * LiftSession.ThrustSpeed);
                Visual.Move(LiftSession.DeltaTime * -LiftSession.Gravity);
            }
            else
            {
                Visual.Move(LiftSession.DeltaTime * LiftSession.LimitSpeed);
            }

            Speed = LiftSession.ThrustSpeed - LiftSession.Gravity;

            // The loaded box keeps the size it had at Load time; only its centre is moved to the
            // lift's centre plus BoundsDiff.
            if (LiftSession.LoadedBounds == null)
                return;

            Bounds newLoadedBounds = (Bounds)LiftSession.LoadedBounds;
            newLoadedBounds.center = Visual.Bounds.center + (Vector3.up * LiftSession.BoundsDiff);
            LiftSession.LoadedBounds = newLoadedBounds;
        }

        private void Undock()
        {
            // The event fires before the level is cleared, so handlers still receive it.
            Undocked.SafeInvoke(this, LiftSession.DockedLevel);
            LiftSession.DockedLevel = null;
            LiftSession.DockingStartPos = null;
        }

        private void AbortDocking()
        {
            // The event fires before the docking level is cleared, so handlers still receive it.
            DockingAborted.SafeInvoke(this, LiftSession.DockingLevel);
            LiftSession.DockingLevel = null;
            LiftSession.DockingStartPos = null;
        }

        /// <summary>
        /// The Last values are zeroed too, so no falloff carries over. State, limit fields and
        /// docking time are left unchanged.
        /// </summary>
        private void ResetMovements()
        {
            LiftSession.ThrustSpeed = 0;
            LiftSession.SpeedAtChange = 0;
            LiftSession.Gravity = 0;
            LiftSession.ActionDuration = 0;
            LiftSession.FreeFallTime = 0;

            LiftSession.LastThrustSpeed = 0;
            LiftSession.LastGravity = 0;
        }

        /// <summary>
        /// Passengers are taken in order, and any that do not fit are refused. Remaining space also
        /// subtracts load reserved by other pending batches. For example, capacity 4 with load 1
        /// leaves 3: weights 2, 2, 1 give in, refused, in.
        /// </summary>
        private IEnumerator LoadPassengersAsync(IPassenger[] waitingPassengers)
        {
            Queue<IPassenger> queue = new Queue<IPassenger>();
            int loadedInThisBatch = 0;
            int remainingSpace = Capacity - (LiftSession.ReservedLoad + CurrentLoad);
            foreach (IPassenger passenger in waitingPassengers)
            {
                int weight = passenger.Type.Weight;
                if (remainingSpace < weight)
                {
                    passenger.UnsuccessfulBoarding(this);
                    continue;
                }

                remainingSpace -= weight;
                loadedInThisBatch += weight;
                passenger.PrepareForBoarding(this);
                queue.Enqueue(passenger);
            }

            LiftSession.ReservedLoad += loadedInThisBatch;
            float boardingInterval = LiftSession.Session.LiftConstants.BoardingInterval;
            IObjectiveSession currentObj = LiftSession.Session.CurrentObjective;

            // Waits frame by frame while another batch is boarding, or while less than one
            // interval has passed since the last boarding.
            while (LiftSession.IsLoading || LiftSession.Session.ElapsedTime - LiftSession.LastLoadingTime < boardingInterval)
                yield return null;

            // If the objective changed while waiting, the reservation is released and the batch
            // exits without taking the loading flag.
            if (LiftSession.Session.CurrentObjective != currentObj)
            {
                LiftSession.ReservedLoad -= loadedInThisBatch;
                Debug.LogWarning("Leaving the async load cause the objective changed while waiting");
                yield break;
            }
            // Holding this flag makes other batches wait in the loop above.
            LiftSession.IsLoading = true;

            while (queue.Any())
            {
                // Stops if undocked or the objective is no longer running. Passengers still queued
                // receive AbortBoarding after the loop.
                if (!IsDocked || !_stageSession.CurrentObjective.IsActiveAndRunning)
                    break;

                IPassenger passenger = queue.Dequeue();
                // The timestamp is taken even when the passenger's visual is gone, so the next
                // batch still waits one interval.
                LiftSession.LastLoadingTime = LiftSession.Session.ElapsedTime;
                if (passenger.Visual.IsDestroyed)
                    Debug.LogWarning("Passenger Visual was destroyed when trying to Load");
                else
                    Load(passenger);

                // Exits here so there is no wait after the last passenger.
                if (!queue.Any())
                    break;
                yield return new WaitForSeconds(boardingInterval);
            }

            // The whole reservation is released, because boarded passengers now count in
            // CurrentLoad instead.
            LiftSession.ReservedLoad -= loadedInThisBatch;
            foreach (var passenger in queue)
                passenger.AbortBoarding(this);
            LiftSession.IsLoading = false;
        }

        /// <summary>
        /// Only when docked, passengers fully aboard go to a random side, and those still boarding
        /// go back to the platform on their own side by the sign of XPosition. The list is cleared
        /// either way.
        /// </summary>
        private void UnloadRemainingPassengers()
        {
            IPassenger[] undockingPassengers = Passengers.Where(p => !p.IsLoading).ToArray();
            if (LiftSession.DockedLevel != null)
            {
                foreach (IPassenger passenger in undockingPassengers)
                    passenger.UnloadOntoPlatform(UnityEngine.Random.value > 0.5f ? LiftSession.DockedLevel.LeftPlatform : LiftSession.DockedLevel.RightPlatform, true);
            }

            IPassenger[] loadingPassengers = Passengers.Where(p => p.IsLoading && !p.Visual.IsDestroyed).ToArray();

            if (LiftSession.DockedLevel != null)
            {
                foreach (IPassenger passenger in loadingPassengers)
                    passenger.ReAttachToPlatform(passenger.XPosition < 0 ? LiftSession.DockedLevel.LeftPlatform : LiftSession.DockedLevel.RightPlatform);
            }

            Passengers.Clear();
        }

        /// <summary>
        /// Load calls this after adding the passenger, so the load passed already includes its
        /// weight.
        /// </summary>
        private void AssignSeat(Visuals.IPassengerVisual passengerVisual)
        {
            Visual.AssignVisualSeat(passengerVisual, CurrentLoad);
        }

        #region Game Flow
        public void StartObjective(IObjectiveSession session)
        {
            Visual.StartObjective(session);
        }
        public void Pause()
        {
            Visual.Pause();
            foreach (var passenger in Passengers)
            {
                passenger.Pause();
            }
        }

        public void Resume()
        {
            Visual.Resume();
            foreach (var passenger in Passengers)
            {
                passenger.Resume();
            }
        }

        /// <summary>
        /// Adopts a session handed out by Disconnect and refreshes the load display. The visual and
        /// the passengers are revived either way.
        /// </summary>
        public void Revive(IReviveData data)
        {
            if (data.LiftTransferData != null)
            {
                _liftSession = data.LiftTransferData.LiftSession;
                Visual.UpdateLoad(CurrentLoad, Capacity, Passengers);
            }
            
            Visual.Revive(data);
            foreach (var passenger in Passengers)
            {
                passenger.Revive(data);
            }
        }

        /// <summary>
        /// The displayed load is cleared first, then passengers, motion and all docking fields are
        /// reset.
        /// </summary>
        public void Restart()
        {
            Visual.UpdateLoad(0, Capacity, null, 0);
            Visual.Restart();

            Passengers.Clear();
            ResetMovements();

            LiftSession.DockingLevel = LiftSession.DockedLevel = null;
            LiftSession.DockingStartPos = null;
        }

        /// <summary>
        /// Passengers are notified first, then unloaded or reattached if docked.
        /// </summary>
        public void FinishObjective(IObjectiveCompletedData data)
        {
            Visual.FinishObjective(data);
            foreach (IPassenger item in Passengers)
                item.FinishObjective(data);

            UnloadRemainingPassengers();
        }

        public void FinishStage(IStageCompletedData data)
        {
            Visual.FinishStage(data);
            // Stays set until CompleteOutro. Meanwhile gravity is 0 and GoDown targets a speed of
            // 0.
            LiftSession.IsInOutro = true;
            foreach (IPassenger item in Passengers)
                item.FinishStage(data);

            UnloadRemainingPassengers();
        }

        public void ObjectiveFailed(IObjectiveFailedData failedData)
        {
            Visual.ObjectiveFailed(failedData);
            foreach (IPassenger item in Passengers)
                item.ObjectiveFailed(failedData);
        }

        public void Destroy()
        {
            Visual.Destroy();

            // Passengers live in the session, so after Disconnect there are none here to destroy.
            if (LiftSession == null)
                return;

            foreach (IPassenger item in Passengers)
                item.Destroy();
        }

        /// <summary>
        /// Debug readout of movement internals, meant for IMGUI drawing.
        /// </summary>
        public void DrawGUI()
        {
            GUILayout.Space(100);
            GUILayout.Label("Speed: " + Speed.ToString("F2"));
            GUILayout.Label("Gravity: " + LiftSession.Gravity.ToString("F2"));
            GUILayout.Label("State: " + LiftSession.State);
            GUILayout.Label("Actual speed: " + LiftSession.ThrustSpeed.ToString("F2"));
            GUILayout.Label("Speed at change: " + LiftSession.SpeedAtChange.ToString("F2"));
            GUILayout.Label("Limit speed: " + LiftSession.LimitSpeed.ToString("F2"));
            GUILayout.Label("Action duration: " + LiftSession.ActionDuration.ToString("F2"));
        }

        /// <summary>
        /// Only passengers are advanced here; lift motion comes from the input calls.
        /// </summary>
        public void Refresh(float deltaTime)
        {
            foreach (IPassenger passenger in Passengers)
            {
                passenger.Refresh(deltaTime);
            }
        }

        /// <summary>
        /// duration is the time the input has been held. SpeedAtChange is captured only when
        /// entering UpThrust, so the lerp start stays fixed while the input is held.
        /// </summary>
        public void GoUp(float duration, float deltaTime)
        {
            if (LiftSession.State != MoveState.UpThrust)
            {
                LiftSession.SpeedAtChange = LiftSession.ThrustSpeed; // Ho ponemos primero para poder usar el actual
            }

            Visual.HandleUpThrust(duration);

            LiftSession.ActionDuration = duration;
            LiftSession.FreeFallTime = 0;
            LiftSession.DeltaTime = deltaTime;
            LiftSession.State = MoveState.UpThrust;
            TargetSpeed = MaxSpeed;

            Move(deltaTime);
        }

        /// <summary>
        /// During the outro the target is 0 and no down-thrust visual is played.
        /// </summary>
        public void GoDown(float duration, float deltaTime)
        {
            if (LiftSession.State != MoveState.DownThrust)
                LiftSession.SpeedAtChange = LiftSession.ThrustSpeed;

            LiftSession.FreeFallTime = 0;
            LiftSession.ActionDuration = duration;
            LiftSession.DeltaTime = deltaTime;
            LiftSession.State = MoveState.DownThrust;
            TargetSpeed = LiftSession.IsInOutro ? 0 : -MaxSpeed;

            if (!LiftSession.IsInOutro)
                Visual.HandleDownThrust(duration);

            Move(deltaTime);
        }

        /// <summary>
        /// The first call stores the start, zeroes motion and raises DockingStarted. Later calls
        /// move the lift from that start to the level's height along the Docking curve, keeping x
        /// and z. It docks once the curve reaches 1, after enough accumulated time.
        /// </summary>
        public void Dock(ILevel level, float duration, float deltaTime)
        {
            if (LiftSession.DockingStartPos == null)
            {
                LiftSession.DockingTime = 0;
                LiftSession.DockingLevel = level;
                LiftSession.DockingStartPos = Visual.Transform.position;
                ResetMovements();
                DockingStarted.SafeInvoke(this, level);
            }
            LiftSession.DockingTime += deltaTime;
            float lerpValue = LiftSession.Curves.Docking.Evaluate(LiftSession.DockingTime);

            Vector3 currentPos = Visual.Transform.position;
            Vector3 targetPos = new Vector3(currentPos.x, level.YPosition, currentPos.z);
            Vector3 newPos = Vector3.Lerp((Vector3)LiftSession.DockingStartPos, targetPos, lerpValue);
            Visual.Transform.position = newPos;
            // Reported speed is this frame's displacement divided by deltaTime.
            Speed = (newPos.y - currentPos.y) / deltaTime;
            Visual.HandleDocking(duration, level);

            if (lerpValue < 1)
                return;

            Speed = 0;
            LiftSession.DockingTime = 0;
            LiftSession.DockingStartPos = null;
            LiftSession.DockedLevel = level;

            Visual.HandleConfirmedDocking(level);

            Docked.SafeInvoke(this, level);
        }

        /// <summary>
        /// Switches to the matching post-thrust state. FreeFallTime accumulates only here, and
        /// because Move runs, calling this while docked undocks.
        /// </summary>
        public void HandleNoInput(float duration, float deltaTime)
        {
            if (LiftSession.State == MoveState.DownThrust)
                LiftSession.State = MoveState.PostDownThrust;
            else if (LiftSession.State == MoveState.UpThrust)
                LiftSession.State = MoveState.PostUpThrust;

            LiftSession.FreeFallTime += deltaTime;
            LiftSession.DeltaTime = deltaTime;

            Visual.HandleGravity(duration);

            Move(deltaTime);
        }

        public void PrepareForNewObjective()
        {
            // Each margin is the objective's offset plus the default from the lift constants, and
            // Move uses them as inward limits from the view edges.
            LiftSession.UpperMargin = LiftSession.Session.CurrentObjective.Objective.UpperLiftLimitOffset + LiftSession.Session.LiftConstants.DefaultLiftUpperLimit;
            LiftSession.LowerMargin = LiftSession.Session.CurrentObjective.Objective.LowerLiftLimitOffset + LiftSession.Session.LiftConstants.DefaultLiftLowerMargin;
            // The docked level is cleared without raising Undocked.
            LiftSession.DockedLevel = null;

            foreach (IPassenger passenger in Passengers)
                passenger.Destroy();

            Passengers.Clear();

            Visual.PrepareForNewObjective();
        }

        /// <summary>
        /// Checks against the actual load only, not load reserved by pending batches.
        /// </summary>
        public bool HasRoomFor(IPassenger passenger)
        {
            return (Capacity - CurrentLoad) >= passenger.Type.Weight;
        }

        public void Load(IPassenger passenger)
        {
            // The passenger is added first so CurrentLoad and the seat include it. UpdateLoad
            // receives the weight as a positive change.
            Passengers.Add(passenger);
            AssignSeat(passenger.Visual);
            Visual.UpdateLoad(CurrentLoad, Capacity, new IPassenger[] { passenger }, passenger.Type.Weight);
            passenger.LoadOntoLift(this);

            Bounds newBounds = Visual.Bounds;
            // Covers the lift and each passenger aboard where it stands now, this one included, so
            // BoundsDiff is how far the combined centre sits above the lift's own centre.
            newBounds.Encapsulate(Visual.Bounds);
            foreach (IPassenger rider in Passengers)
                newBounds.Encapsulate(rider.Visual.Bounds);
            // For example, a lift centre at y = 0 with a combined centre at y = 0.8 gives 0.8,
            // which Move reapplies each frame.
            LiftSession.BoundsDiff = (newBounds.center - Visual.Bounds.center).y;

            LiftSession.LoadedBounds = newBounds;
        }

        /// <summary>
        /// Flattens every platform's list, removes those passengers, unloads each onto the platform
        /// it is keyed under, then reports the total weight as a negative change.
        /// </summary>
        public void Unload(IDictionary<IPlatform, List<IPassenger>> arrivers)
        {
            var arrivedPassengers = arrivers.SelectMany(a => a.Value).ToArray();
            Passengers.RemoveRange(arrivedPassengers);
            foreach (var pair in arrivers)
                foreach (var passenger in pair.Value)
                    passenger.UnloadOntoPlatform(pair.Key, false);

            int unloadedWeight = arrivedPassengers.Sum(p => p.Type.Weight);

            Visual.UpdateLoad(CurrentLoad, Capacity, arrivedPassengers, -unloadedWeight);

            // When the lift is empty it returns to using the visual's own bounds.
            if (CurrentLoad == 0)
                LiftSession.LoadedBounds = null;
        }

        public void TryLoadPassengers(IPassenger[] waitingPassengers)
        {
            // Returns immediately, because boarding runs over later frames on the session's
            // coroutine runner.
            LiftSession.Session.CoroutineRunner.StartCoroutine(LoadPassengersAsync(waitingPassengers));
        }

        public void ThrustDepleted()
        {
            Visual.ThrustDepleted();
        }

        public void CompleteOutro()
        {
            // Ends the outro, so gravity and downward thrust behave normally again.
            LiftSession.IsInOutro = false;
            Visual.ThrustDepleted();
        }

        public void GetIntoPosition(TweenSetup tweenSetup, float targetY, Transform levelParent, float delay)
        {
            Visual.GetIntoPosition(tweenSetup, targetY, levelParent, delay);
        }

        public void HandleSpeedChanged(bool anySpeedChangeActive, float changeMultiplier)
        {
            Visual.HandleSpeedChanges(anySpeedChangeActive, changeMultiplier);
        }

        public void GiftSequenceStarted()
        {
            // Deactivating the object makes IsHidden true.
            Visual.GameObject.SetActive(false);
        }

        public LiftTransferData Disconnect()
        {
            // The session travels with the returned data. Until Revive supplies one, members that
            // read LiftSession see null.
            var transferData = new LiftTransferData { LiftSession = _liftSession };
            Visual.Disconnect(transferData);
            _liftSession = null;

            return transferData;
        }
        #endregion
    }
}
