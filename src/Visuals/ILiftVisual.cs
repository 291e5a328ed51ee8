/*
 * Contract for a lift's visual side. It is prepared either with a lift and stage session for play
 * or with SetupForMenu for menu display. After that, gameplay calls it with thrust, gravity,
 * docking, load, speed and seating events. It can also be tweened into place, moved to a height,
 * or disconnected with transfer data.
 */
using Fox.UI;
using Valdaro.Gameplay;
using UnityEngine;
using System.Collections.Generic;

namespace Valdaro.Visuals
{
    public interface ILiftVisual : IGameComponent
    {
        Transform Transform { get; }
        GameObject GameObject { get; }
        float Height { get; }

        Bounds Bounds { get; }
        bool IsMovingIntoPosition { get; }

        void Setup(ILift lift, IStageSession stageSession);
        void SetupForMenu();
        void HandleUpThrust(float duration);
        void HandleDownThrust(float duration);
        /// <summary>
        /// UpdateLoad has two overloads: this one takes a passenger array and the load change, and
        /// the other takes an enumerable of existing passengers and no change count.
        /// </summary>
        void UpdateLoad(int load, int capacity, IPassenger[] passengers, int loadChange);
        void Move(float y);
        void HandleConfirmedDocking(ILevel level);
        void HandleGravity(float duration);
        /// <summary>
        /// HandleDocking takes a duration and a level, while HandleConfirmedDocking takes only the
        /// level.
        /// </summary>
        void HandleDocking(float duration, ILevel level);
        void PrepareForNewObjective();
        void AssignVisualSeat(IPassengerVisual visual, int currentLoad);
        void UpdateLoad(int currentLoad, int capacity, IEnumerable<IPassenger> existingPassengers);
        void ThrustDepleted();
        void PlaySelectAnimation();
        void DeSelectInMenu();
        void ShowMoveUpArrow();
        void HideMoveUpArrow();
        /// <summary>
        /// Takes a tween setup, a target height, the level parent Transform and a start delay.
        /// </summary>
        void GetIntoPosition(TweenSetup tweenSetup, float targetY, Transform levelParent, float delay);
        void HandleSpeedChanges(bool hasAnyChangeActive, float speedMultiplier);
        void Disconnect(LiftTransferData data);
    }
}
