/*
 * Contract for the whole run across stages: it exposes shared constants, camera and settings, the
 * current, previous and next stage, completed sessions, total score and bonuses, and revive rules.
 * CreateNextStageSession takes the last played Objective and returns the new IStageSession, and
 * revive eligibility is checked per ReviveMethod and FailReason.
 */
using Fox;
using Valdaro.Core;
using Valdaro.Visuals;
using Valdaro.User;
using System.Collections.Generic;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public interface IValdaroSession
    {
        float ElapsedTime { get; }
        Rect GameBounds { get; }
        IUserSettings UserSettings { get; }
        GameConstants Constants { get; }
        IGameCamera GameCamera { get; }
        FoxBase CoroutineRunner { get; }
        LiftConstants LiftConstants { get; }
        PassengerConstants PassengerConstants { get; }
        Stage NextStage { get; }
        IStageSession CurrentStage { get; }
        bool IsCompleted { get; }
        float ProgressionInTower { get; }
        IStageSession PreviousStage { get; }
        int Score { get; }
        bool HasMoreStages { get; }
        IEnumerable<IStageSession> CompletedSessions { get; }
        IEnumerable<IStageSession> Sessions { get; }
        int CurrentReviveCost { get; }
        bool CanReviveUsingCoins { get; }
        /// <summary>
        /// Unlock state is keyed by string, holding one bool per key.
        /// </summary>
        Dictionary<string, bool> StageUnlockStatus { get; }
        int DeadPassengers { get; }
        int FloorBonus { get; }
        int TimeBonus { get; }
        int DeliveredPassengersBonus { get; }
        int DeadPassengersBonus { get; }

        IStageSession CreateNextStageSession(Objective lastPlayedObjective);
        bool CanReviveUsingMethod(ReviveMethod method, FailReason failReason);
        bool CanReviveUsingAds(FailReason reason);
    }
}
