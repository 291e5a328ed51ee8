/*
 * Models one tower floor as a left and a right platform and moves passengers between them and a
 * docked lift. Dock unloads passengers onto their platforms and boards waiting ones, and Refresh
 * keeps boarding while a lift stays docked during the current objective. Undock, Restart and
 * Revive change which lift is docked, and the other lifecycle calls are forwarded to both
 * platforms, left first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valdaro.Gameplay
{
	public class Level : ILevel, IGameComponent
	{
		private readonly IPlatform     _left;
		private readonly IPlatform     _right;
		private readonly IStageSession _session;
		private ILift                  _dockedLift;
		private IObjectiveSession      _objectiveSession;

		/// <summary>
		/// Both platforms are pointed back at this level here, so neither may be null.
		/// </summary>
		public Level(IStageSession session, IPlatform left, IPlatform right, int levelInTower)
		{
			LevelInTower = levelInTower;
			_session     = session;
			_left        = left;
			_right       = right;
			_right.ParentLevel = this;
			_left.ParentLevel  = this;
		}

		/// <summary>
		/// The level's height is read from the left platform only.
		/// </summary>
		public float        YPosition => _left.YPosition;
		public int          LevelInTower { get; private set; }
		public IPlatform    LeftPlatform  => _left;
		public IPlatform    RightPlatform => _right;

		public IEnumerable<IPlatform> Platforms
		{
			get
			{
				yield return LeftPlatform;
				yield return RightPlatform;
			}
		}

		public IEnumerable<IPassenger> Passengers => Platforms.SelectMany((p) => p.Passengers);

		private bool IsDocked => _dockedLift != null;
		private bool IsRunning => _objectiveSession != null && _objectiveSession.IsActiveAndRunning;

		public void Refresh(float deltaTime, bool isCurrentObjective)
		{
			_left.Refresh(deltaTime, IsDocked, isCurrentObjective);
			_right.Refresh(deltaTime, IsDocked, isCurrentObjective);

			if (!isCurrentObjective)
				return;

			// Boarding runs only for the current objective while a lift is docked with free room;
			// the platforms still refresh either way.
			if (!IsDocked || !_dockedLift.HasAnyRoom)
				return;

			// Waiting passengers board longest-waiting first: waits of 3, 7 and 5 seconds are
			// offered as 7, 5, 3.
			var passengers = Platforms.SelectMany((p) => p.Passengers).Where((p) => p.IsReadyToBoard).OrderByDescending((p) => p.ElapsedWaitTime).ToArray();
			if (passengers.Any())
				_dockedLift.TryLoadPassengers(passengers);
		}

		public bool HasColorPresent(Valdaro.Core.IColorProfile colorProfile)
		{
			return LeftPlatform.HasColorPresent(colorProfile) || RightPlatform.HasColorPresent(colorProfile);
		}

		public IEnumerable<IPassenger> Dock(ILift lift)
		{
			_dockedLift = lift;
			var unloaded = new Dictionary<IPlatform, List<IPassenger>>();
			// Drawn once per dock, so every exit-anywhere passenger whose color is on neither
			// platform goes to the same side; with true, all of them go to the left platform.
			var useLeftForConfused = Random.value < 0.5f;
			
			foreach (var platform in Platforms)
			{
				unloaded[platform] = lift.Passengers.Where((p) => p.Profile.Equals(platform.ColorProfile)
				                                                     || (p.Type.WillExitAnywhere && !HasColorPresent(p.Profile) && platform.IsLeftSide == useLeftForConfused)).ToList();
			}

			// The unload lists are built from the lift's passengers before Unload, then freed
			// space is offered to waiting passengers in the same longest-wait order as Refresh.
			lift.Unload(unloaded);

			var leftovers = Platforms.SelectMany((p) => p.Passengers).Where((p) => p.IsReadyToBoard).OrderByDescending((p) => p.ElapsedWaitTime).ToArray();
			if (leftovers.Any())
			{
				lift.TryLoadPassengers(leftovers);
			}
			
			return unloaded.SelectMany((a) => a.Value);
		}

		public void Undock()
		{
			_dockedLift = null;
			foreach (var platform in Platforms)
				platform.Undock();
		}

		public void Activate()
		{
			foreach (var platform in Platforms)
				platform.Activate();
		}

		public void StartObjective(IObjectiveSession session)
		{
			_objectiveSession = session;
			foreach (var platform in Platforms)
				platform.StartObjective(session);
		}

		public void Pause()
		{
			foreach (var platform in Platforms)
				platform.Pause();
		}

		public void Resume()
		{
			foreach (var platform in Platforms)
				platform.Resume();
		}

		public void Revive(IReviveData data)
		{
			// A revive swaps the lift only when one is already docked and the data supplies a new
			// one.
			if (data != null && data.HasNewLift && _dockedLift != null)
			{
				_dockedLift = data.NewLift;
			}
			
			foreach (var platform in Platforms)
				platform.Revive(data);
		}

		public void Restart()
		{
			_dockedLift = null;
			foreach (var platform in Platforms)
				platform.Restart();
		}

		public void FinishObjective(IObjectiveCompletedData data)
		{
			foreach (var platform in Platforms)
				platform.FinishObjective(data);
		}

		public void FinishStage(IStageCompletedData data)
		{
			foreach (var platform in Platforms)
				platform.FinishStage(data);
		}

		public void ObjectiveFailed(IObjectiveFailedData failedData)
		{
			foreach (var platform in Platforms)
				platform.ObjectiveFailed(failedData);
		}

		public void Destroy()
		{
			foreach (var platform in Platforms)
				platform.Destroy();
		}
	}
}
