/*
 * Contract for a single passenger, combining IGameComponent lifecycle calls with the profile and
 * type from IPassengerData. It exposes a PassengerState plus further flags for waiting, boarding,
 * panic and dying, and has three Refresh overloads: deltaTime alone, with the passenger in front
 * and a lift-docked flag, or with a platform. Lift interaction is split across PrepareForBoarding,
 * LoadOntoLift, AbortBoarding, UnsuccessfulBoarding and UnloadOntoPlatform.
 */
using Valdaro.Core;
using Valdaro.Visuals;
using System;

namespace Valdaro.Gameplay
{
    public interface IPassenger : IGameComponent, IPassengerData
    {
        IPassengerVisual Visual { get; }
        bool HasTimedOut { get; }
        PassengerState State { get; }
        float Movement { get; }
        bool IsWaitingOrQueued { get; }
        float ElapsedWaitTime { get; }
        float ElapsedWaitPercent { get; }
        IPlatform Platform { get; }
        bool IsBoarding { get; }
        bool IsLoading { get; }
        bool IsReadyToBoard { get; }
        /// <summary>
        /// InPanicSince is a nullable float, so callers must check HasValue before reading its
        /// time.
        /// </summary>
        float? InPanicSince { get; }
        bool IsAboutToDie { get; }
        float XPosition { get; }
        bool IsConfused { get; }
        bool IsInActiveState { get; }
        float Patience { get; }
        int SpawnNumber { get; }

        event Action<IPassenger> Died;
        /// <summary>
        /// The arguments are the passenger, then the new state, then the old state.
        /// </summary>
        event Action<IPassenger, PassengerState, PassengerState> StateChanged;

        void Setup(IPlatform platform, IStageSession session, IPassengerVisual visual, float endOfPlatform, int passengerNumber);
        void Refresh(float deltaTime, IPassenger passengerInFront, bool hasLiftDocked);
        void Kill();
        void Refresh(float deltaTime);
        void PrepareForBoarding(ILift lift);
        void LoadOntoLift(ILift lift);
        void UnloadOntoPlatform(IPlatform platform, bool isForcedUnload);
        void Refresh(float deltaTime, IPlatform platform);
        void AbortBoarding(ILift lift);
        void UnsuccessfulBoarding(ILift lift);
        void Panic();
        void ClosePassengerDied(IPassenger dyingPassenger);
        void ClosePassengerInPanic(IPassenger panicingPassenger);
        void ReAttachToPlatform(IPlatform platform);
        void TurnAndEnqueue(IPlatform platform);
    }
}
