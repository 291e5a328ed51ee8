/*
 * Plays the game automatically by sending the same up, down and reset move requests as a player.
 * An input coroutine starts when an objective loads or the session is revived. The coroutine is
 * stopped and the target cleared on completion, game over or session teardown. Every 0.1 seconds
 * the coroutine either decides a target, fetches passengers, or takes riders to a level showing
 * their color, with MoveTowardsPlatform doing all the moving.
 */
namespace Valdaro.Gameplay
{
    using System;
    using System.Collections;
    using System.Linq;
    using Fox;
    using JetBrains.Annotations;
    using Valdaro.Core;
    using Valdaro.Services;
    using Valdaro.UI;
    using UnityEngine;

    public class BotPlayer : FoxBase
    {
        /// <summary>
        /// Fixed release distance when moving down; moving up uses the factor below, multiplied by
        /// lift speed.
        /// </summary>
        [UsedImplicitly, SerializeField]
        float _minDistanceForRelease = 1.0f;

        [UsedImplicitly, SerializeField]
        float _minDistanceForReleaseGoingUp = 1.0f;

        /// <summary>
        /// Threshold compared with each passenger's ElapsedWaitPercent to decide when a passenger
        /// who cannot fit blocks further fetching.
        /// </summary>
        [UsedImplicitly, SerializeField]
        float _minElapsedForPanic = 0.65f;

        IGameManager _gameManager;
        State _state;
        ILift _lift;
        IStageSession _session;
        IPlatform _targetPlatform;
        ILevel _targetLevel;
        HUDPanel _hudPanel;

        IObjectiveSession ObjectiveSession => _session.CurrentObjective;

        [UsedImplicitly]
        void Awake()
        {
            _gameManager = this.GetGameManager();
            _gameManager.ObjectiveLoaded += data => StartCoroutine(HandleInputAsync);
            _gameManager.ObjectiveCompleted += data => Reset();
            _gameManager.StageCompleted += data => Reset();
            _gameManager.GameOver += data => Reset();
            _gameManager.SessionRevived += rev => StartCoroutine(HandleInputAsync);
            _gameManager.SessionDestroyed += (session, isRestart) => Reset();
        }

        /// <summary>
        /// Keeps _hudPanel, so later runs skip the HUD polling.
        /// </summary>
        void Reset()
        {
            this.StopAllCoroutines();
            _targetPlatform = null;
            _targetLevel = null;
            _state = State.Unknown;
        }

        IEnumerator HandleInputAsync()
        {
            _session = _gameManager.StageSession;
            _lift = _session.Lift;
            // The HUD may not exist yet when the objective loads, so it is polled every 0.3
            // seconds.
            while (_hudPanel == null)
            {
                yield return new WaitForSeconds(0.3f);
                _hudPanel = GetObject<HUDPanel>();
            }

            _hudPanel.SkipCallback = () => true;

            while (!_session.IsRunning)
            {
                yield return new WaitForEndOfFrame();
            }

            while (true)
            {
                switch (_state)
                {
                    case State.Unknown:
                        DecideTarget();
                        break;
                    case State.Fetching:
                        HandleFetching();
                        break;
                    case State.Leaving:
                        HandleDroppingOff();
                        break;
                    default:
                        // Any other state value ends the coroutine with an exception.
                        throw new ArgumentOutOfRangeException();
                }

                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Sends at most one move request per call and returns the absolute vertical distance. A
        /// zero distance takes the downward branch.
        /// </summary>
        float MoveTowardsPlatform(IPlatform platform)
        {
            var dis = platform.YPosition - _lift.YPosition;
            var absDis = Mathf.Abs(dis);
            var isUpMove = dis > 0;
            if (isUpMove)
            {
                // The upward release window grows with speed: factor 1.0 at speed 4 resets input
                // within 4 units.
                if (absDis < this._minDistanceForReleaseGoingUp * _lift.Speed)
                {
                    _gameManager.ResetMove();
                }
                else if (!_lift.IsDocking)
                {
                    if (_lift.DockedLevel != _targetLevel)
                    {
                        _gameManager.RequestUpMove();
                    }
                }
            }
            else
            {
                // Docked at another level while heading down counts as a missed target, so down
                // requests continue even inside the release distance.
                var isMissedTarget = _lift.IsDocked && _lift.DockedLevel != this._targetLevel;
                if (absDis < this._minDistanceForRelease && !isMissedTarget)
                {
                    _gameManager.ResetMove();
                }
                else if (!_lift.IsDocking)
                {
                    _gameManager.RequestDownMove();
                }
            }

            return absDis;
        }

        /// <summary>
        /// Stays docked at the target level until no passenger there both fits the remaining
        /// capacity and still serves an unmet requirement, then goes back to deciding.
        /// </summary>
        void HandleFetching()
        {
            MoveTowardsPlatform(_targetPlatform);
            if (_lift.IsDocked && _lift.DockedLevel == _targetLevel)
            {
                var remainingCapacity = _lift.Capacity - _lift.CurrentLoad;

                var possiblePassengers = _targetLevel.Passengers.Where(p => p.Type.Weight <= remainingCapacity && !ObjectiveSession.HasRequirementFulfilledForPassenger(p, _lift.Passengers.ToArray()) ).ToArray();
                if (!possiblePassengers.Any())
                {
                    _state = State.Unknown;
                }
            }
        }

        void HandleDroppingOff()
        {
            MoveTowardsPlatform(_targetPlatform);
            // While move input is active and there is room, DecideTarget may switch this trip to a
            // fetch.
            if (_gameManager.CurrentInput != MoveInput.None && _lift.HasAnyRoom)
            {
                DecideTarget(this._targetLevel);
            }

            if (_lift.IsDocked && _lift.DockedLevel == _targetLevel)
            {
                _state = State.Unknown;
            }
        }

        /// <summary>
        /// A non-null currentLeaveTarget means the call comes from HandleDroppingOff, which allows
        /// only a switch to fetching. If neither branch applies, the state stays as it is and the
        /// next tick decides again.
        /// </summary>
        void DecideTarget(ILevel currentLeaveTarget = null)
        {
            var remainingCapacity = _lift.Capacity - _lift.CurrentLoad;

            var allPassengers = ObjectiveSession.Levels.SelectMany(l => l.Passengers).ToArray();
            var passengersAndArrivers = _lift.Passengers.Union(ObjectiveSession.Arrivers).ToList();
            // True when every remaining requirement is met by riders together with passengers who
            // have already arrived.
            var allCompleted = ObjectiveSession.RemainingRequirements.Select(q => q.Key).All(o => o.IsFulfilled(passengersAndArrivers));

            // A passenger nearing the end of its wait who cannot fit blocks fetching, so riders
            // are delivered first.
            var anyOnPanic = allPassengers.Any(p => p.ElapsedWaitPercent > _minElapsedForPanic &&
                                                    p.Type.Weight > remainingCapacity);

            // An empty lift always counts as having something to fetch.
            var anyWaitingToFetch = allPassengers.Any(p => p.Type.Weight <= remainingCapacity && p.IsWaitingOrQueued) || _lift.CurrentLoad == 0;

            if (anyWaitingToFetch && !anyOnPanic && !allCompleted && remainingCapacity > 0)
            {
                var liftPassengers = _lift.Passengers.ToArray();
                // Candidates fit and either serve an unmet requirement or have waited over 0.5;
                // the longest wait comes first, and ties go to the lower spawn number.
                var possiblePassengers = allPassengers.Where(p => p.Type.Weight <= remainingCapacity && (!ObjectiveSession.HasRequirementFulfilledForPassenger(p, liftPassengers ) || p.ElapsedWaitPercent > 0.5f)).OrderByDescending(p => p.ElapsedWaitPercent).ThenBy(p => p.SpawnNumber).ToArray();
                if (possiblePassengers.Any())
                {
                    var passenger = possiblePassengers.First();
                    // While delivering upward, a candidate below the lift is ignored.
                    if (currentLeaveTarget != null && currentLeaveTarget.YPosition > _lift.YPosition && passenger.Platform.YPosition < _lift.YPosition)
                    {
                        return;
                    }

                    if (currentLeaveTarget != null)
                    {
                        Debug.Log("New decision made when leaving passenger");
                    }
                    _targetPlatform = passenger.Platform;
                    passenger.Died += data =>
                    {
                        Debug.Log("Reset target as passenger died");
                        DecideTarget();
                    };
                    _state = State.Fetching;
                    _targetLevel = _targetPlatform.ParentLevel;
                }
            }
            else if (currentLeaveTarget == null && _lift.Passengers.Any())
            {
                // Riders are grouped by profile, used as the color key. Groups with unmet
                // requirements come first, since descending order puts true first, then groups
                // with an exit-anywhere rider, then the largest groups.
                var possibleColors = _lift.Passengers
                                          .GroupBy(p => p.Profile)
                                          .OrderByDescending(g => !this.ObjectiveSession.HasRequirementFulfilledForPassenger(g.First()))
                                          .ThenByDescending(g => g.Any(p => p.Type.WillExitAnywhere))
                                          .ThenByDescending(g => g.Count()).ToArray();

                var targetColor = possibleColors.First().Key;
                var liftPos = _lift.YPosition;
                var closestOne = this.ObjectiveSession.Levels.Where(l => l.HasColorPresent(targetColor)).OrderBy(l => Mathf.Abs(liftPos- l.YPosition)).FirstOrDefault();
                // No level shows that color, so the next tick retries.
                if (closestOne == null)
                {
                    return;
                }
                this._targetPlatform = closestOne.LeftPlatform.HasColorPresent(targetColor) ? closestOne.LeftPlatform : closestOne.RightPlatform;
                this._targetLevel = closestOne;
                _state = State.Leaving;
            }
        }

        /// <summary>
        /// Unknown is the default value, so a new or reset bot starts by deciding.
        /// </summary>
        enum State
        {
            Unknown,
            Fetching,
            Leaving
        }
    }
}
