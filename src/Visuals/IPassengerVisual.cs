/*
 * Contract for one passenger's visual. It has one setup for gameplay, with a session, passenger,
 * platform and direction, and another for celebration, with a profile and an audio mixer group.
 * Gameplay drives it with movement calls that take a frame delta, state-change notices, loading
 * and unloading, seat assignment, and panic and death reactions. It also exposes its position,
 * bounds, animator, audio pool and seat progress for callers to read.
 */
using Valdaro.Gameplay;
using UnityEngine;
using UnityEngine.Audio;
using Valdaro.Core;
using Fox.Helpers;

namespace Valdaro.Visuals
{
    public interface IPassengerVisual : IGameComponent
    {
        Vector3 Position { get; }
        Transform Transform { get; }
        Vector3 LocalPosition { get; }
        float ActualSpeed { get; }
        bool IsLoading { get; }
        Bounds Bounds { get; }
        Animator Animator { get; }
        bool IsDestroyed { get; }
        AudioSourcePool Audio { get; }
        IPassenger Passenger { get; }
        bool HasArrivedAtSeat { get; }
        Vector3 SeatOffset { get; }

        void Setup(IStageSession session, IPassenger passenger, IPlatform platform, int direction);
        void SetupForCelebration(IStageSession stageSession, IPassengerProfile profile, AudioMixerGroup endSectionGroup);
        /// <summary>
        /// Receives the frame delta, the current PassengerState and a wait time in one call.
        /// </summary>
        void Refresh(float deltaTime, PassengerState state, float waitTime);
        void Kill();
        /// <summary>
        /// Walk and Run both take the passenger in front, so movement can depend on the queue
        /// ahead.
        /// </summary>
        void Walk(float deltaTime, IPassenger passengerInFront);
        void Run(float deltaTime, IPassenger passengerInFront);
        void Enter(float deltaTime);
        /// <summary>
        /// Exit and Leave both take the platform involved, as does Unload.
        /// </summary>
        void Exit(float deltaTime, IPlatform platform);
        void Leave(float deltaTime, IPlatform platform);
        void Load();
        void Unload(IPlatform platform);
        void WaitingStarted();
        void StateChanged(PassengerState newState, PassengerState oldState);
        void PrepareForBoarding(float deltaTime, bool reachedPlatformEnd);
        void UnsuccessfulBoarding(ILift lift);
        /// <summary>
        /// Panic takes a remaining time, and the next two calls notify this visual about another
        /// passenger who is panicking or dying.
        /// </summary>
        void Panic(float remaingTime);
        void ClosePassengerInPanic(IPassenger panicingPassenger);
        void ClosePassengerDied(IPassenger dyingPassenger);
        void TurnAndEnqueue(IPlatform platform);
        void Hibernate();
        void AssignSeat(LiftSeat liftSeat);
    }
}
