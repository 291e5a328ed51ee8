/*
 * Contract for one platform of a level, exposing its color, geometry, side, floor numbers and
 * passenger list. Setup takes the stage session, color profile, visual, direction, floor in
 * objective, floor in tower and width, and CreatePassenger builds a passenger from profile, type,
 * visuals and number. PassengerArrived, PassengerLeft and ReAttach are the passenger-facing calls,
 * and color changes go through SetColor or SetToColorWithDelay.
 */
using Valdaro.Core;
using Valdaro.Visuals;
using System.Collections.Generic;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public interface IPlatform : IGameComponent
    {
        IColorProfile ColorProfile { get; }
        Color Color { get; }
        Transform Transform { get; }
        GameObject GameObject { get; }
        Vector3 SpawnPoint { get; }
        /// <summary>
        /// Direction is an int rather than an enum, so no sign or value range is fixed by this
        /// contract.
        /// </summary>
        int Direction { get; }
        float PlatformLength { get; }
        bool IsAvailable { get; }
        List<IPassenger> Passengers { get; }
        bool IsLeftSide { get; }
        bool IsTopFloor { get; }
        bool IsUnderControls { get; }
        float SafeEndOfPlatform { get; }
        float ActualEndOfPlatform { get; }
        int Level { get; }
        IPlatformVisual Visual { get; }
        float YPosition { get; }
        ILevel ParentLevel { get; set; }
        int FloorInTower { get; }

        void Setup(IStageSession session, IColorProfile color, IPlatformVisual visual, int direction, int floorInObjective, int floorNumberInTower, float width);
        IPassenger CreatePassenger(IPassengerProfile profile, IPassengerType type, PassengerVisuals visuals,  int passengerNumber);
        void Refresh(float deltaTime, bool hasLiftDocked, bool isCurrentObjective);
        void SetColor(IColorProfile color, bool pending, bool autoActivateColor);
        void Undock();
        void PassengerArrived(IPassenger passenger, bool isForcedUnload);
        void PassengerLeft(IPassenger passenger);
        bool HasColorPresent(IColorProfile colorProfile);
        void Activate();
        void Hibernate();
        void SetToColorWithDelay(IColorProfile color, float fadeTime);
        void ReAttach(IPassenger passenger);
    }
}
