using System.Collections.Generic;
using System.Linq;
using Fox;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay
{
	/// <summary>
	/// One side of a floor, on the level prefab. Both sides of a floor sit at x 0 with their local
	/// x axis pointing away from the lift (the left side is turned around), so distances along the
	/// platform are the absolute world x. Passengers spawn at the outer end, queue towards the lift
	/// and wait there; the platform runs them every frame, makes them panic and die when their
	/// patience runs out, and walks arrivers off.
	/// </summary>
	public class Platform : FoxBase, IPlatform
	{
		/// <summary>
		/// Passengers closer than this to a panicking or dying one react to it.
		/// </summary>
		private const float CloseDistance = 1.5f;

		/// <summary>
		/// A confused arriver turns back to queue once it has walked this far past the drop point.
		/// </summary>
		private const float ConfusedTurnDistance = 1.5f;

		/// <summary>
		/// Where the lift edge is: arrivers past it walk away.
		/// </summary>
		[UsedImplicitly, SerializeField]
		private float _actualEndOfPlatform = 1f;

		/// <summary>
		/// Where waiting passengers stop, a little before the lift edge.
		/// </summary>
		[UsedImplicitly, SerializeField]
		private float _safeEndOfPlatform = 1.2f;

		private readonly List<IPassenger> _passengers = new List<IPassenger>();
		private readonly List<IPassenger> _arrivers = new List<IPassenger>();
		private readonly HashSet<IPassenger> _confusedArrivers = new HashSet<IPassenger>();
		private IStageSession _session;
		private Objective _objective;
		private IObjectiveSession _objectiveSession;

		public IColorProfile ColorProfile { get; private set; }
		public Color Color => ColorProfile.BaseColor;
		public Transform Transform => transform;
		public GameObject GameObject => gameObject;
		public int Direction { get; private set; }
		public float PlatformLength { get; private set; }
		public List<IPassenger> Passengers => _passengers;
		public bool IsLeftSide => Direction == 1;
		public bool IsTopFloor => Level == _objective.NumberOfFloors;
		public float SafeEndOfPlatform => _safeEndOfPlatform;
		public float ActualEndOfPlatform => _actualEndOfPlatform;
		public int Level { get; private set; }
		public int FloorInTower { get; private set; }
		public IPlatformVisual Visual { get; private set; }
		public float YPosition => transform.position.y;
		public ILevel ParentLevel { get; set; }

		/// <summary>
		/// The outer end of the platform, moved by the objective's spawn offset.
		/// </summary>
		public Vector3 SpawnPoint => transform.TransformPoint(new Vector3(PlatformLength + _objective.SpawnPointOffset, 0f, 0f));

		/// <summary>
		/// The bottom floor on the side of the steering buttons is hidden behind them.
		/// </summary>
		public bool IsUnderControls => Level == 1 && _objective.ShowSteeringButtons && IsLeftSide == _session.UserSettings.UseLeftHandedMode;

		/// <summary>
		/// A new passenger fits when every queued one has walked at least its own width away from
		/// the spawn point.
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				if (IsUnderControls)
				{
					return false;
				}
				var spawnDistance = Mathf.Abs(SpawnPoint.x);
				return _passengers.All(p => p.Visual.IsDestroyed || spawnDistance - Mathf.Abs(p.XPosition) > p.Type.Width);
			}
		}

		public void Setup(IStageSession session, IColorProfile color, IPlatformVisual visual, int direction, int floorInObjective, int floorNumberInTower, float width)
		{
			_session = session;
			Direction = direction;
			Level = floorInObjective;
			FloorInTower = floorNumberInTower;
			PlatformLength = width;
			// The objective is the one whose floors, counted on from the earlier objectives, hold
			// this floor of the tower.
			var stage = session.Stage;
			_objective = stage.Objectives.First(o => ContentManager.Stages.GetLevelBaseNumber(stage, o) + floorInObjective == floorNumberInTower);

			Visual = visual;
			if (!visual.WasManuallyGenerated)
			{
				visual.Transform.SetParent(transform, false);
			}
			visual.Setup(session, floorInObjective, floorNumberInTower, IsLeftSide);
			SetColor(color, false, false);
		}

		public IPassenger CreatePassenger(IPassengerProfile profile, IPassengerType type, PassengerVisuals visuals, int passengerNumber)
		{
			var passenger = new Passenger(profile, type);
			var visualObject = Instantiate(visuals.Prefab, SpawnPoint, Quaternion.identity, transform);
			var visual = GetInterface<IPassengerVisual>(visualObject.transform);
			visual.Setup(_session, passenger, this, Direction);
			passenger.Setup(this, _session, visual, SafeEndOfPlatform, passengerNumber);
			_passengers.Add(passenger);
			return passenger;
		}

		public void Refresh(float deltaTime, bool hasLiftDocked, bool isCurrentObjective)
		{
			_passengers.RemoveAll(p => p.Visual.IsDestroyed);
			_arrivers.RemoveAll(p => p.Visual.IsDestroyed);
			_confusedArrivers.RemoveWhere(p => p.Visual.IsDestroyed);

			// Arrivers walk off even on a floor that is no longer played.
			foreach (var arriver in _arrivers.ToArray())
			{
				arriver.Refresh(deltaTime, this);
			}

			if (!isCurrentObjective)
			{
				return;
			}

			// Front of the queue first: the passenger closest to the lift.
			var queue = _passengers.OrderBy(p => Mathf.Abs(p.XPosition)).ToArray();
			IPassenger inFront = null;
			foreach (var passenger in queue)
			{
				passenger.Refresh(deltaTime, inFront, hasLiftDocked);
				inFront = passenger;
			}

			if (_objectiveSession == null || !_objectiveSession.IsActiveAndRunning)
			{
				return;
			}

			foreach (var passenger in queue)
			{
				if (passenger.IsBoarding || !passenger.IsInActiveState)
				{
					continue;
				}
				if (passenger.HasTimedOut)
				{
					_passengers.Remove(passenger);
					passenger.Kill();
					foreach (var close in ClosePassengers(passenger))
					{
						close.ClosePassengerDied(passenger);
					}
				}
				else if (_objective.UsePatience && passenger.IsAboutToDie && passenger.InPanicSince == null)
				{
					passenger.Panic();
					foreach (var close in ClosePassengers(passenger))
					{
						close.ClosePassengerInPanic(passenger);
					}
				}
			}

			foreach (var arriver in _confusedArrivers.ToArray())
			{
				if (arriver.State == PassengerState.WalkingAway
				    && Mathf.Abs(arriver.XPosition) >= SafeEndOfPlatform + ConfusedTurnDistance)
				{
					_arrivers.Remove(arriver);
					_confusedArrivers.Remove(arriver);
					_passengers.Add(arriver);
					arriver.TurnAndEnqueue(this);
				}
			}
		}

		private IEnumerable<IPassenger> ClosePassengers(IPassenger passenger)
		{
			return _passengers.Where(p => p != passenger && p.IsInActiveState && Mathf.Abs(p.XPosition - passenger.XPosition) <= CloseDistance).ToArray();
		}

		/// <summary>
		/// The colour counts at once, even when its visual is still pending.
		/// </summary>
		public void SetColor(IColorProfile color, bool pending, bool autoActivateColor)
		{
			ColorProfile = color;
			Visual.SetColor(color, pending, autoActivateColor);
		}

		public void SetToColorWithDelay(IColorProfile color, float fadeTime)
		{
			ColorProfile = color;
			Visual.ResetToColor(color, fadeTime);
		}

		/// <summary>
		/// Nothing to do: passengers stop running once Refresh is told the lift has left, and the
		/// lift aborts boardings it has not finished.
		/// </summary>
		public void Undock()
		{
		}

		public void PassengerArrived(IPassenger passenger, bool isForcedUnload)
		{
			_arrivers.Add(passenger);
			if (passenger.IsConfused)
			{
				_confusedArrivers.Add(passenger);
				Visual.ConfusedPassengerArrived(passenger);
			}
			else
			{
				Visual.PassengerArrived(passenger);
			}
		}

		public void PassengerLeft(IPassenger passenger)
		{
			_passengers.Remove(passenger);
			Visual.PassengerLeft(passenger);
		}

		public bool HasColorPresent(IColorProfile colorProfile)
		{
			return !ColorProfile.IsNeutral && colorProfile != null && ColorProfile.Id == colorProfile.Id;
		}

		public void Activate()
		{
			Visual.Activate();
		}

		/// <summary>
		/// Waiting passengers of a floor that is left behind run off (top floor) or vanish.
		/// </summary>
		public void Hibernate()
		{
			foreach (var passenger in _passengers)
			{
				passenger.Visual.Hibernate();
			}
		}

		/// <summary>
		/// Takes back a passenger that was still boarding when the lift emptied.
		/// </summary>
		public void ReAttach(IPassenger passenger)
		{
			if (!_passengers.Contains(passenger))
			{
				_passengers.Add(passenger);
			}
		}

		private IEnumerable<IPassenger> AllPassengers => _passengers.Concat(_arrivers).ToArray();

		public void StartObjective(IObjectiveSession session)
		{
			_objectiveSession = session;
			Visual.StartObjective(session);
		}

		public void Pause()
		{
			Visual.Pause();
			foreach (var passenger in AllPassengers)
			{
				passenger.Pause();
			}
		}

		public void Resume()
		{
			Visual.Resume();
			foreach (var passenger in AllPassengers)
			{
				passenger.Resume();
			}
		}

		public void Revive(IReviveData data)
		{
			Visual.Revive(data);
			foreach (var passenger in AllPassengers)
			{
				passenger.Revive(data);
			}
		}

		/// <summary>
		/// Every passenger goes; the objective spawns new ones.
		/// </summary>
		public void Restart()
		{
			Visual.Restart();
			foreach (var passenger in AllPassengers)
			{
				passenger.Restart();
			}
			_passengers.Clear();
			_arrivers.Clear();
			_confusedArrivers.Clear();
		}

		public void FinishObjective(IObjectiveCompletedData data)
		{
			Visual.FinishObjective(data);
			foreach (var passenger in AllPassengers)
			{
				passenger.FinishObjective(data);
			}
		}

		public void FinishStage(IStageCompletedData data)
		{
			Visual.FinishStage(data);
			foreach (var passenger in AllPassengers)
			{
				passenger.FinishStage(data);
			}
		}

		public void ObjectiveFailed(IObjectiveFailedData failedData)
		{
			Visual.ObjectiveFailed(failedData);
			foreach (var passenger in AllPassengers)
			{
				passenger.ObjectiveFailed(failedData);
			}
		}

		public void Destroy()
		{
			foreach (var passenger in AllPassengers)
			{
				passenger.Destroy();
			}
			_passengers.Clear();
			_arrivers.Clear();
			_confusedArrivers.Clear();
			Visual.Destroy();
		}
	}
}
