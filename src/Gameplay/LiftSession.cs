/*
 * Holds the mutable per-lift state that movement, docking and loading code read and write,
 * together with the constants, movement curves and stage session fixed at construction. Every
 * other field is public and starts at its default, so callers must set it themselves. The nullable
 * fields stay null until assigned, which lets code tell an unset start position, loaded bounds or
 * limit-start speed from a zero value.
 */
using System.Collections.Generic;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.Visuals;
using UnityEngine;
#pragma warning disable 0649

namespace Valdaro.Gameplay
{
	public class LiftSession
	{
		public readonly IStageSession                   Session;
		/// <summary>
		/// The list reference is fixed, but its contents can be changed by any holder of the
		/// session.
		/// </summary>
		public readonly List<IPassenger>                Passengers = new List<IPassenger>();
		public readonly LiftMovement                    Curves;
		public          ILevel                          DockedLevel;
		public          ILevel                          DockingLevel;
		public          float                           DeltaTime;
		public          float                           LastThrustSpeed;
		public          float                           LimitSpeed;
		public          float                           FreeFallTime;
		public          float                           ActionDuration;
		public          float                           Gravity;
		public          MoveState                       State;
		public          float                           LastGravity;
		public          float                           ThrustSpeed;
		public          float                           SpeedAtChange;
		public          Vector3?                        DockingStartPos;
		public          float                           DockingTime;
		public          bool                            IsLoading;
		public          int                             ReservedLoad;
		public          bool                            IsInOutro;
		public          Bounds?                         LoadedBounds;
		public          float                           BoundsDiff;
		public          float                           LastLoadingTime;
		public          float                           UpperMargin;
		public          float                           LowerMargin;
		public          float                           LimitTime;
		public          float?                          SpeedOnLimitStart;

		public LiftSession(LiftConstants constants, LiftMovement curves, IStageSession session)
		{
			Constants = constants;
			Curves    = curves;
			Session   = session;
		}

		public LiftConstants    Constants { get; }
	}
}
