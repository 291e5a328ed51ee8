/*
 * Contract for the lift: per-frame movement calls (GoUp, GoDown, HandleNoInput, Dock) take both a
 * duration and the frame deltaTime, loading goes through HasRoomFor and Load, and Unload takes a
 * dictionary of passengers keyed by platform. Four events report docking stages. Disconnect
 * returns LiftTransferData, the same type IReviveData carries next to its settable NewLift.
 */
using Valdaro.Core;
using Valdaro.Visuals;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public interface ILift : IGameComponent
    {
        float TargetSpeed { get; }
        float YPosition { get; }
        string LiftId { get; }
        bool IsDocked { get; }
        ILiftProfile Profile { get; }
        /// <summary>
        /// Passengers is exposed as a mutable List, so callers can change its contents directly.
        /// </summary>
        List<IPassenger> Passengers { get; }
        ILiftVisual Visual { get; }
        float Speed { get; }
        bool IsLimited { get; }
        Bounds Bounds { get; }
        bool IsDocking { get; }
        bool HasAnyRoom { get; }
        bool CanUndock { get; }
        int Capacity { get; }
        float TotalSpeed { get; }
        bool IsMovingIntoPosition { get; }
        bool IsHidden { get; }
        int CurrentLoad { get; }
        ILevel DockedLevel { get; }

        void GoUp(float duration, float deltaTime);
        void GoDown(float duration, float deltaTime);
        void Dock(ILevel level, float duration, float deltaTime);
        bool HasRoomFor(IPassenger passenger);
        void Refresh(float deltaTime);
        void Load(IPassenger passenger);
        void Unload(IDictionary<IPlatform, List<IPassenger>> arrivers);
        void HandleNoInput(float duration, float deltaTime);
        void PrepareForNewObjective();
        void DrawGUI();

        /// <summary>
        /// Each docking event passes the lift first and the level second.
        /// </summary>
        event Action<ILift, ILevel> Docked;
        event Action<ILift, ILevel> Undocked;
        event Action<ILift, ILevel> DockingStarted;
        void TryLoadPassengers(IPassenger[] waitingPassengers);
        event Action<ILift, ILevel> DockingAborted;
        void ThrustDepleted();
        void CompleteOutro();
        /// <summary>
        /// Takes a tween setup, a target height, the Transform that parents levels, and a start
        /// delay.
        /// </summary>
        void GetIntoPosition(Fox.UI.TweenSetup tweenSetup, float targetY, Transform levelParent, float delay);
        void HandleSpeedChanged(bool anySpeedChangeActive, float changeMultiplier);
        void GiftSequenceStarted();
        LiftTransferData Disconnect();
    }
}
