/*
 * Central game contract exposing the active IValdaroSession and IStageSession, the current lift
 * and input, settings, stats and profile, and many events for gameplay moments such as objective
 * and stage loading and completion, lift docking, passenger spawns and deaths, pickups, pause and
 * revive. Movement requests go through RequestUpMove, RequestDownMove and ResetMove, alongside
 * CurrentInput. Try-prefixed methods return a bool result, while BuyLiftForMoney reports through a
 * callback carrying the profile and a bool.
 */
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.User;
using Valdaro.UI;
using Valdaro.Visuals;
using Valdaro.Services;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;

namespace Valdaro.Services
{
    public interface IGameManager
    {
        LiftProfile CurrentLiftProfile { get; }
        float CurrentThrustLevel { get; }
        bool IsLeftHanded { get; }
        event Action<IUserSettings> SettingsChanged;
        /// <summary>
        /// GameOver carries the concrete ObjectiveFailedData, while IGameComponent.ObjectiveFailed
        /// takes the IObjectiveFailedData interface.
        /// </summary>
        event Action<ObjectiveFailedData> GameOver;
        event Action<ObjectiveLoadedData> ObjectiveLoaded;
        event Action<StageLoadedData> StageLoaded;
        event Action<ObjectiveCompletedData> ObjectiveCompleted;
        event Action<StageCompletedData> StageCompleted;
        event Action<StageOutroCompletedData> StageOutroCompleted;
        event Action<PassengerSavedData> PassengersSaved;
        event Action PassengerDied;
        event Action<PausedData> Paused;
        event Action UnPaused;
        event Action<IStageSession> SessionRevived;
        /// <summary>
        /// The flag says whether the session is destroyed for a restart.
        /// </summary>
        event Action<ValdaroSession, bool> SessionDestroyed;
        event Action<IStageSession, float> SessionUpdate;
        /// <summary>
        /// These four lift events share ILift's Action&lt;ILift, ILevel&gt; shape: lift first, then
        /// level.
        /// </summary>
        event Action<ILift, ILevel> LiftDocked;
        event Action<ILift, ILevel> LiftUndocked;
        event Action<ILift, ILevel> LiftDockingStarted;
        event Action<ILift, ILevel> LiftDockingAborted;
        event Action<IUserStats> ProgressChanged;
        event Action<PassengerSpawnedData> PassengerSpawned;
        event Action<IPickup, PickupEventData> PickupConfirmed;
        event Action<IPickup> NewPickupSpawned;
        event Action<IStageSession> SessionRestarted;
        event Action<IObjectiveSession, Stage> ObjectiveBuildStarted;

        float CurrentSpeed { get; }
        GameCamera GameCamera { get; }
        int RecordFloor { get; }
        IUserSettings Settings { get; }
        IUserStats UserStats { get; }
        Rect GameBounds { get; }
        bool IsReady { get; }
        MoveInput CurrentInput { get; }
        ILift CurrentLift { get; }
        IStageSession StageSession { get; }
        IValdaroSession Session { get; }
        bool UseReleaseSecurity { get; }
        List<UserLift> OwnedLifts { get; }
        List<UserLift> AvailableLifts { get; }
        IUserProfile Profile { get; }
        string VersionInfo { get; }
        StageLibrary EditorLib { get; }
        Stage LastBuiltStage { get; set; }
        int SessionCount { get; }

        event Action EndOfLevelGiftCollected;
        event Action NewHighestFloorAchieved;

        void RequestDownMove();
        void RequestUpMove();
        void ResetMove();
        /// <summary>
        /// The stage is optional; calling StartNextObjective() passes null.
        /// </summary>
        void StartNextObjective(Stage stage = null);
        /// <summary>
        /// Pause() with no argument passes true for usePausePanel; UnPause and Resume are separate
        /// calls.
        /// </summary>
        void Pause(bool usePausePanel = true);
        void UnPause();
        void Resume();
        void PauseCountdown(float time);
        void ResetToFirstStage();
        void SetCurrentLift(ILiftProfile newLift, bool saveProfile);
        void UpdateSettings(IUserSettings newSettings);
        void ResumeToNextStage();
        void ResetUserStats();
        void Restart();
        bool TryRevive(ReviveMethod method);
        /// <summary>
        /// Returns a System.IO.FileInfo, which describes a path and need not point at an existing
        /// file.
        /// </summary>
        FileInfo GetFilePath(string fileName);
        bool TryUpgradeLiftSpeed();
        bool TryUpgradeLiftCapacity();
        bool TrySaveCheckpoint(Stage stage);
        bool TrySkipObjective(Objective obj);
        void TriggerHapticFeedback();
        void TriggerHapticFeedback(iOSHapticFeedback.iOSFeedbackType feedbackType);
        bool TryUnlockLift(ILiftProfile profile);
        /// <summary>
        /// The result comes through the callback with the lift profile and a bool, not as a return
        /// value.
        /// </summary>
        void BuyLiftForMoney(ILiftProfile liftProfile, Action<ILiftProfile, bool> callback);
        void UnlockAllLifts();
        void LockAllLifts();
        void EnableDebug();
        void UnlockPassenger(PassengerSetup passenger);
        void LockPassenger(PassengerSetup passenger);
        void AddDebugCoins(int coins);
        void QuitCurrentGame();
        void SendAllLogs(bool forceSend = true);
        void CollectGift();
        /// <summary>
        /// GiftClaimed passes the gift and its GiftPickupEventData, the same pair
        /// IStageSession.OutroCompleted takes.
        /// </summary>
        event Action<IGift, GiftPickupEventData> GiftClaimed;
        void SaveProfile();
        ILiftProfile GetActualLiftToClaim(IGift gift);
        void SkipTutorial();
        void SkipObjective();
        void DisableAds();
        void ResetHasNewFloorRecord();
        void UpdatePlayButtonPressesStats();
        void UpdateRestartStats();
        void ResetRestartStats();
        void ResetPlayButtonPressesStats();
        void ConfirmCheckpointPopupSeen();

        /// <summary>
        /// Carries the session and a Stage, matching the parameters of
        /// IStageVisualsHandler.ResetVisuals.
        /// </summary>
        event Action<IValdaroSession, Stage> VisualResetNeeded;
        /// <summary>
        /// The isPending flag matches the parameter of the same name in
        /// IStageVisualsHandler.SetupBuiltObjective.
        /// </summary>
        void BuildObjective(IStageSession session, IObjectiveSession objSession, bool isPending);

        event Action<IObjectiveSession> ObjectiveStarted;
        void EnsureRemovedFromLists(IPickupItem pickupItem);
        void PrepareForNextStage();
    }
}
