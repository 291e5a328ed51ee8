/*
 * Runs the game's per-frame loop in one singleton component and ties user data, stage sessions,
 * lift movement, passenger spawning and pickups together. Awake loads settings, stats and profile
 * from disk synchronously, and Start resolves the service managers and can replace content
 * libraries with downloaded ones. StartNextObjective creates a session when none exists, builds
 * the objective's levels and platforms, then starts the HandleGameAsync coroutine that spawns
 * passengers, while Update turns the stored input into lift motion. Docking, deaths, depleted
 * thrust or time and collected pickups come back as handlers that advance objectives, save
 * progression and raise the public events. ResetObjective and ResetGame stop the coroutines and
 * tear the stage down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Fox;
using Fox.Extensions;
using Fox.Helpers;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.UI;
using Valdaro.User;
using Valdaro.Visuals;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Valdaro.Services
{
	/// <summary>
	/// This is where the main game loop is run and handled, UI and gameplay results and input are tied to the main state in this object.
	/// Since decoupling each sub-system into pluggable modules would cause bloated generalization and would subsequently
	/// make it harder to follow the code flow, we are keeping this as a single managing object. The object should NOT know about the game design
	/// of the game. Any numerical values should be isolated outside the core logic so that it's easier to balance from one place.
	/// </summary>
	public class GameManager : Singleton<GameManager>, IGameManager, IAppManager, ILogable
	{
		#region Private Variables

		/// <summary>
		/// Selects where PrepareStages and EditorLib take stages from: the single debug stage, the
		/// debug library, or the content library.
		/// </summary>
		[UsedImplicitly, SerializeField] private StageSource _stageSource;

		/// <summary>
		/// Used as the only stage of a session when this is a debug build and the source is
		/// StageSource.DebugStage.
		/// </summary>
		[UsedImplicitly, SerializeField] private Stage _debugStage = null;
		[UsedImplicitly, SerializeField] private StageLibrary _debugStageLibrary = null;
		/// <summary>
		/// Stage ids removed from the prepared stage list in debug builds; when this list has any
		/// entry it replaces the ignored stages from the user settings.
		/// </summary>
		[UsedImplicitly, SerializeField, HideInInspector, StageId(true)] private string[] _debugIgnoredStages = null;

		/// <summary>
		/// yMin is the height of the first floor of every objective in BuildObjective, before the
		/// objective's BaseLevelOffset is added.
		/// </summary>
		[UsedImplicitly, SerializeField] private Rect _gameBounds;

		/// <summary>
		/// Instantiated twice per floor by BuildObjective, once for each side, and expected to
		/// carry a Platform component.
		/// </summary>
		[UsedImplicitly, SerializeField] private GameObject _levelPrefab = null;

		[UsedImplicitly, SerializeField] private GameCamera _gameCamera = null;

		/// <summary>
		/// Replaced in Awake by the result of LoadOrCreate; each floor-record notification is shown
		/// once and then consumed.
		/// </summary>
		[UsedImplicitly, SerializeField] private QueuedNotificationCollection _showProgressNotifications = null;

		[UsedImplicitly, SerializeField] private iOSHapticFeedback _hapticFeedback = null;

		[UsedImplicitly, SerializeField] private bool _showDebugLogs;

		/// <summary>
		/// Makes UseReleaseSecurity true in debug builds, which changes both the security flag
		/// passed to the data reads and writes and the folder the files live in.
		/// </summary>
		[UsedImplicitly, SerializeField] private bool _forceReleaseSecurity = false;
		/// <summary>
		/// When set in the editor, Start writes the lift and stage libraries and a generated build
		/// manifest as JSON under the project's data path.
		/// </summary>
		[UsedImplicitly, SerializeField] private bool _exportContentJson = false;

		[UsedImplicitly, SerializeField] private Texture2D _debugViewImage = null;

		[UsedImplicitly, SerializeField] private LogHelper _logger = null;
		[UsedImplicitly, SerializeField] private LogHelper _generalLogger = null;

		/// <summary>
		/// When true, Start fetches both content libraries from their external URLs; _liftConstants
		/// stays null, and IsReady false, until the lift download callback has run.
		/// </summary>
		[UsedImplicitly, SerializeField] private bool _loadExternalLibraries = false;

		/// <summary>
		/// Lift id that AvailableLifts leaves out.
		/// </summary>
		[UsedImplicitly, SerializeField, LiftId(null)] private string _tutorialLift = null;

		private ICoinManager _coinManager;
		private IFacebookService _facebook;
		private ITutorialManager _tutorialManager;
		private ValdaroScreenManager _screenManager;
		private AnalyticsManager _analyticsManager;
		private ILeaderboardService _leaderboardService;
		private IStoreService _storeService;
		private IStageVisualsHandler _stageVisualsHandler;

		private ValdaroSession _session;
		private Objective _lastPlayedObjective;
		private UserStats _userStats;
		private UserSettings _settings;
		private UserProfile _profile;

		private LiftConstants _liftConstants;
		private GameConstants _gameConstants;

		/// <summary>
		/// Seconds the current move input has been held; ResetMove and a limited lift set it back
		/// to zero, and every lift movement call receives it.
		/// </summary>
		private float _actionTime;
		/// <summary>
		/// Written by RequestUpMove, RequestDownMove and ResetMove, read once per frame by the
		/// running and completed session handlers.
		/// </summary>
		private MoveInput _currentInput;
		/// <summary>
		/// True while WaitForPassengersToExit runs; during that time HandleRunningSession ignores
		/// input and the lift stays where it is.
		/// </summary>
		private bool _waitingForArrivers;
		/// <summary>
		/// Set by BuildObjective to the stage it built; PrepareStages resumes from it when a
		/// checkpoint mode is active, and ResetGame clears or keeps it.
		/// </summary>
		private Stage _lastBuiltStage;

		/// <summary>
		/// Time of the last exception that triggered a log upload, used to throttle uploads in
		/// HandleExceptionLog.
		/// </summary>
		private float? _lastExceptionLogTime;

		/// <summary>
		/// Pickup items currently in the scene; their count is held at the stage's
		/// MaxSimultaneousPickups and the first one pushes new spawns apart.
		/// </summary>
		private readonly List<IPickupItem> _currentPickupItems = new List<IPickupItem>();
		private IObjectiveSession _waitingObjective;

		/// <summary>
		/// While true, StageSession.Refresh is told not to run the countdown; PauseCountdown sets
		/// it and clears it after a delay.
		/// </summary>
		private bool _isCountdownPaused;

		/// <summary>
		/// The passenger spawn loop waits while this is true so that no passenger appears during a
		/// color swap.
		/// </summary>
		private bool _isSwappingColors;

		/// <summary>
		/// Holds the latest delayed thrust-pickup coroutine so ResetObjective can stop it.
		/// </summary>
		private Coroutine _pickupCoroutine = null;

		/// <summary>
		/// Time of the last debug objective completion; further S-key or multi-touch completions
		/// are ignored for 4 seconds after it.
		/// </summary>
		private float _debugTimeSinceObjectiveCompleted = 0;

		/// <summary>
		/// Turns on the desktop and debug key handling in Update on mobile devices.
		/// </summary>
		private bool _isDebugEnabled;

		#endregion

		public StageSource StageSource => _stageSource;

		public int RecordScore => _userStats.HighestScore;

		public string[] DebugIgnoredStages
		{
			get { return _debugIgnoredStages; }
			set { _debugIgnoredStages = value; }
		}

		public int SessionCount => Profile.AppSessionCount;

		/// <summary>
		/// Null until a session exists; many members below read StageSession or ActiveLift without
		/// a check and so need a running session.
		/// </summary>
		public IStageSession StageSession => _session == null ? null : _session.CurrentStage;

		public IValdaroSession Session => _session;

		/// <summary>
		/// Falls back to ContentManager.Stages unless the debug library is assigned and selected as
		/// the source.
		/// </summary>
		public StageLibrary EditorLib => _debugStageLibrary != null && _stageSource == StageSource.DebugLibrary ? _debugStageLibrary : ContentManager.Stages;

		public LiftProfile CurrentLiftProfile => _profile.CurrentLift;

		/// <summary>
		/// Reports 100 when there is no stage session.
		/// </summary>
		public float CurrentThrustLevel => StageSession?.RemainingThrust ?? 100;

		public bool IsLeftHanded => _settings.UseLeftHandedMode;

		public float CurrentSpeed => StageSession.Lift.TargetSpeed;

		public int RecordFloor => _userStats.HighestFloor;

		public IUserSettings Settings => _settings;

		public GameCamera GameCamera => _gameCamera;

		public IUserStats UserStats => _userStats;

		public Rect GameBounds => _gameBounds;

		/// <summary>
		/// Becomes true once lift constants are assigned, which with external libraries happens
		/// only after the download callback.
		/// </summary>
		public bool IsReady => _liftConstants != null;

		/// <summary>
		/// Always true in non-debug builds; in debug builds only when _forceReleaseSecurity is set.
		/// </summary>
		public bool UseReleaseSecurity => !Debug.isDebugBuild || _forceReleaseSecurity;

		public List<UserLift> OwnedLifts => _profile.Lifts.Where(l => l.IsOwned).ToList();

		public List<UserLift> AvailableLifts => _profile.Lifts.Where(l => l.LiftId != _tutorialLift).ToList();

		public IUserProfile Profile => _profile;

		public string VersionInfo
		{
			// Build number, commit and build time are added only when real build info exists; the
			// Unity version, build target, session count and one version stamp per monitored
			// library are always added.
			get
			{
				var builder = new StringBuilder();
				if (RuntimeBuildInfo.HasRealInfo)
				{
					builder.AppendLineFormat("Build number: {0}", RuntimeBuildInfo.Manifest.BuildNumber);
					builder.AppendLineFormat("Commit number: {0}", RuntimeBuildInfo.Manifest.ScmCommitId);
					builder.AppendLineFormat("Build time: {0}", RuntimeBuildInfo.Manifest.BuildStartTimeParsed.ToString("MMMM dd HH:mm"));
				}
				builder.AppendLineFormat("Unity version: {0}", RuntimeBuildInfo.Manifest.UnityVersion);
				builder.AppendLineFormat("Build target: {0}", RuntimeBuildInfo.Manifest.CloudBuildTargetName);
				builder.AppendLineFormat("Session count: {0}", SessionCount);
				foreach (var lib in MonitoredLibs)
				{
					builder.AppendLine(lib.VersionStamp);
				}
				return builder.ToString();
			}
		}

		public MoveInput CurrentInput => _currentInput;

		public ILift CurrentLift => ActiveLift;

		public Stage LastBuiltStage
		{
			get { return _lastBuiltStage; }
			set { _lastBuiltStage = value; }
		}

		/// <summary>
		/// Fetched on first use and cached for later calls.
		/// </summary>
		private IStageVisualsHandler VisualsHandler => _stageVisualsHandler ?? (_stageVisualsHandler = this.GetStageVisualsHandler());

		private ILift ActiveLift => StageSession.Lift;

		private Stage ActiveStage => StageSession.Stage;

		/// <summary>
		/// These resolve through GetFilePath, so their folder depends on UseReleaseSecurity.
		/// </summary>
		private FileInfo UserStatsFile => GetFilePath("stats");

		private FileInfo ProfileFile => GetFilePath("profile");

		private FileInfo SettingsFile => GetFilePath("settings");

		/// <summary>
		/// Yields the lift library and then the stage library; VersionInfo prints a stamp for each.
		/// </summary>
		private IEnumerable<ContentLibrary> MonitoredLibs
		{
			get
			{
				yield return ContentManager.Lifts;
				yield return ContentManager.Stages;
			}
		}

		private PassengerLibrary PassengerLibrary => ContentManager.Passengers;

		#region Game Events

		public event Action<IUserSettings> SettingsChanged;
		public event Action<ObjectiveFailedData> GameOver;
		public event Action<ObjectiveLoadedData> ObjectiveLoaded;
		public event Action<ObjectiveCompletedData> ObjectiveCompleted;
		public event Action<StageCompletedData> StageCompleted;
		public event Action<PassengerSavedData> PassengersSaved;
		public event Action PassengerDied;
		public event Action<PausedData> Paused;
		public event Action UnPaused;
		public event Action<IStageSession> SessionRevived;
		public event Action<ValdaroSession, bool> SessionDestroyed;
		public event Action<IStageSession> SessionRestarted;
		public event Action<IStageSession, float> SessionUpdate;
		public event Action<ILift, ILevel> LiftDocked;
		public event Action<ILift, ILevel> LiftUndocked;
		public event Action<ILift, ILevel> LiftDockingStarted;
		public event Action<ILift, ILevel> LiftDockingAborted;
		public event Action<IUserStats> ProgressChanged;
		public event Action<IGift, GiftPickupEventData> GiftClaimed;
		public event Action<PassengerSpawnedData> PassengerSpawned;
		public event Action<StageLoadedData> StageLoaded;
		public event Action<StageOutroCompletedData> StageOutroCompleted;
		public event Action<IPickup, PickupEventData> PickupConfirmed;
		public event Action<IPickup> NewPickupSpawned;
		public event Action<IValdaroSession, Stage> VisualResetNeeded;
		public event Action<IObjectiveSession, Stage> ObjectiveBuildStarted;
		public event Action<IObjectiveSession> ObjectiveStarted;
		public event Action EndOfLevelGiftCollected;
		public event Action NewHighestFloorAchieved;

		#endregion

		#region Unity Methods

		// ReSharper disable once UnusedMember.Local
		[UsedImplicitly]
		private void Awake()
		{
			// The general logger is connected before anything else so output from the loading
			// steps below reaches it.
			_generalLogger.ConnectToOutput();
			_gameConstants = ContentManager.GameConstants;
			// The serialized collection is passed in and replaced by whatever LoadOrCreate
			// returns, so later reads use the loaded notification state.
			_showProgressNotifications = QueuedNotificationCollection.LoadOrCreate(_showProgressNotifications);
			// User data needs to load synchronously as we can otherwise enter the game without loaded stats.
			SetupUserData();
		}

		// ReSharper disable once UnusedMember.Local
		[UsedImplicitly]
		private void Start()
		{
			// Content export runs only in the editor and only when the flag is set; it happens
			// before any service lookup.
			if (Application.isEditor && _exportContentJson)
			{
				var path = $"{Application.dataPath}/lifts.json";
				this.WriteData(new FileInfo(path), new ExternalLiftLibrary().Create(ContentManager.Lifts, ContentManager.Lifts.Constants));
				path = $"{Application.dataPath}/stages.json";
				this.WriteData(new FileInfo(path), new ExternalStageLibrary().Create(ContentManager.Stages, ContentManager.Stages.Constants));
				path = $"{Application.dataPath}/UnityCloud/UnityCloudBuildManifest_Debug.json.txt ";
				this.WriteData(new FileInfo(path), CloudBuildManifest.CreateFakeManifest());
			}
			_coinManager = this.GetCoinManager();
			_tutorialManager = this.GetTutorialManager();
			_screenManager = this.GetScreenManager();
			_analyticsManager = this.GetAnalyticsManager();
			_leaderboardService = this.GetExternalLeaderboardService();
			_storeService = this.GetStoreService();
			_facebook = this.GetFacebookService();

			// Store confirmations of owned products unlock the matching lift through
			// ProductRestored.
			_storeService.OwnedProductConfirmed += ProductRestored;

			_analyticsManager.InitializeGameAnalytics();

			// With external libraries, lift constants are assigned in the download callback, which
			// also runs when parsing fails or the external version is not newer.
			if (_loadExternalLibraries)
			{
				this.LoadExternalLibrary<ExternalLiftLibrary, LiftProfile, LiftConstants>(ContentManager.Lifts, () => _liftConstants = ContentManager.Lifts.Constants);
				this.LoadExternalLibrary<ExternalStageLibrary, Stage, StageConstants>(ContentManager.Stages, null);
			}
			else
			{
				_liftConstants = ContentManager.Lifts.Constants;
			}

			// Every log message is routed to HandleExceptionLog, which filters for exceptions.
			Application.logMessageReceived += HandleExceptionLog;
			// Every confirmed pickup applies its effects through HandlePickupCollection;
			// PickupCollected raises PickupConfirmed only for items still tracked.
			PickupConfirmed += HandlePickupCollection;
		}

		private void ProductRestored(string productId, string receipt)
		{
			_logger.LogDebug("Purchase restored with ID {0}", productId);
			// The lift's ReadableId is lower-cased but the product id is compared as received, so
			// only product ids in lower case can match; when no lift matches nothing happens.
			var lift = ContentManager.Lifts.FirstOrDefault(l => l.ReadableId.ToLower() == productId);
			if (lift != null && TryUnlockLift(lift))
			{
				_logger.LogDebug($"Successfully unlocked lift: {lift.Name}");
			}
		}

		// Note: we only send one exception log per 60 seconds, as a long spew of exceptions with the same issue would otherwise flood our performance and data.
		private void HandleExceptionLog(string condition, string stackTrace, LogType type)
		{
			// Only exceptions in player builds count. The time is stamped before the delayed
			// upload, so with an exception at 10 s the logs go out at 11 s and the next upload can
			// start at 70 s, since 70 − 10 is no longer below 60.
			if (type != LogType.Exception || Application.isEditor)
				return;
			if (_lastExceptionLogTime.HasValue && Time.time - _lastExceptionLogTime.Value < 60f)
				return;
			_lastExceptionLogTime = Time.time;
			this.Delay(1f, () =>
			{
				Log("Exception detected, sending applicable logs", false);
				// Passing false sends only the loggers configured to send on exceptions.
				SendAllLogs(false);
			});
		}

		/// <summary>
		/// Links the logged-in user's id to the profile and saves it at once.
		/// </summary>
		private void FacebookUserLoggedIn()
		{
			Log("Facebook user connected", false);
			_profile.ConnectFacebook(_facebook.User.Id);
			SaveProfile();
		}

		private void SetupUserData()
		{
			// Settings are always read with the security flag off, while stats and profile follow
			// UseReleaseSecurity.
			this.ReadDataOrDefault(SettingsFile, out _settings, false);
			this.ReadDataOrDefault(UserStatsFile, out _userStats, UseReleaseSecurity);
			// The boolean returned by the profile read chooses between AddDefaultLifts and
			// UpdateLifts.
			if (this.ReadDataOrDefault(ProfileFile, out _profile, UseReleaseSecurity))
			{
				_profile.AddDefaultLifts();
			}
			else
			{
				_profile.UpdateLifts();
			}
			// Each load of user data counts as an app session.
			_profile.UpdateAppSessionCount();

			// An empty checkpoint defaults to "Gold Mine", the same value TrySaveCheckpoint and
			// SkipTutorial write.
			if (string.IsNullOrEmpty(_userStats.CheckpointStage))
			{
				_userStats.CheckpointStage = "Gold Mine";
			}
		}

		/// <summary>
		/// Losing focus stamps LastSeenAt; regaining it after more than MinutesBetweenAppSessions
		/// counts a new app session, so with a limit of 30 minutes a 45-minute absence increments
		/// the count and a 10-minute one does not. The profile is saved on every focus change.
		/// </summary>
		[UsedImplicitly]
		private void OnApplicationFocus(bool focus)
		{
			if (!focus)
			{
				_profile.LastSeenAt = DateTime.UtcNow;
			}
			else if ((DateTime.UtcNow - _profile.LastSeenAt).TotalMinutes > _gameConstants.MinutesBetweenAppSessions)
			{
				_profile.UpdateAppSessionCount();
			}
			SaveProfile();
		}

		private void LoadExternalLibrary<TExternalLib, TItem, TConstants>(IContentLibrary<TItem, TConstants> localLibrary, Action callback)
			where TExternalLib : ExternalLibrary<TItem, TConstants>
			where TItem : IUpdateable<TItem>
		{
			// The download runs as a coroutine, so the library keeps its local values until the
			// callback runs.
			StartCoroutine(LoadExternalDataAsync(localLibrary.ExternalLibUrl, (result) =>
			{
				var json = Encoding.UTF8.GetString(result);
				TExternalLib externalLib;
				try
				{
					// A null deserialization result is turned into a JsonReaderException so it
					// takes the same fallback path as invalid JSON.
					externalLib = JsonConvert.DeserializeObject<TExternalLib>(json) ?? throw new JsonReaderException("The loaded library is empty.");
				}
				catch (JsonReaderException)
				{
					Debug.LogError("Failed to deserialize the loaded library, falling back on the local asset.");
					// The callback still runs on failure so dependent state such as the lift
					// constants gets set from the local asset.
					callback.SafeInvoke();
					return;
				}
				// Only a strictly newer version is applied: with local version 5, external 5 is
				// ignored and external 6 is read in.
				if (externalLib.Version <= localLibrary.Version)
				{
					Log("{0}: the external source was ignored as the version number ({1}) was lower than or equal to the current ({2}).", false, localLibrary.GetType().Name, externalLib.Version, localLibrary.Version);
				}
				else
				{
					Log("{0}: updated to version {1} from external source.", false, localLibrary.GetType().Name, externalLib.Version);
					localLibrary.ReadExternalValues(externalLib);
				}

				callback.SafeInvoke();
			}));
		}

		private IEnumerator LoadExternalDataAsync(string url, Action<byte[]> callback)
		{
			// The coroutine yields until the request finishes and then hands its raw bytes to the
			// callback.
			var rawDataCall = new WWW(url);
			yield return rawDataCall;
			callback.SafeInvoke(rawDataCall.bytes);
		}

		// ReSharper disable once UnusedMember.Local
		[UsedImplicitly]
		private void Update()
		{
			// Without an active stage session only the editor debug keys are handled; nothing else
			// in the loop runs.
			if (StageSession == null || !StageSession.IsActive)
			{
				if (Application.isEditor)
					HandleDebugInput();
				return;
			}
			var dt = Time.deltaTime;
			// The countdown advances only while PauseCountdown is not in effect.
			StageSession.Refresh(dt, !_isCountdownPaused);
			SessionUpdate.SafeInvoke(StageSession, dt);

			// Desktop keys work in the editor, on non-mobile platforms, or on mobile after
			// EnableDebug.
			if (!Application.isMobilePlatform || Application.isEditor || _isDebugEnabled)
			{
				HandleDesktopInput();
				// The debug T key can drop the session, so the session is checked again before the
				// state switch.
				if (StageSession == null)
				{
					return;
				}
			}

			// Only Running and Completed move the lift; Done, Paused and GameOver leave it
			// untouched for this frame.
			switch (StageSession.State)
			{
				case SessionState.Running:
					HandleRunningSession(StageSession, dt);
					break;
				case SessionState.Done:
				case SessionState.Paused:
				case SessionState.GameOver:
					break;
				case SessionState.Completed:
					HandleCompletedSession(StageSession, dt);
					break;
			}
		}

		#endregion

		#region Game State Handling

		private void CreateNewValdaroSession(Stage stage)
		{
			// Clears the floor-record flag, counts and saves a game session, prepares the stage
			// list with any skipped prefix as completed, then opens the first stage session.
			Log("CreateNewValdaroSession", true);
			ResetHasNewFloorRecord();
			_profile.SessionCount++;
			SaveProfile();
			var stages = PrepareStages(out var stagesCompleted, stage);
			_session = new ValdaroSession(this, stages, stagesCompleted, CurrentLiftProfile, _profile.CurrentLiftData, _gameCamera, _profile.SessionCount);
			CreateNewStageSession();
		}

		private void CreateNewStageSession()
		{
			Log("Create new session", true);
			// Pooled props and backgrounds are destroyed so the new stage builds fresh ones.
			this.GetPoolHandler().DestroyPool<PlatformProps>();
			this.GetPoolHandler().DestroyPool<StageBackground>();
			// The remembered objective is handed over once and then cleared, so a restart from an
			// objective applies only to this stage session.
			var stageSession  = _session.CreateNextStageSession(_lastPlayedObjective);
			_lastPlayedObjective = null;
			StageLoaded.SafeInvoke(new StageLoadedData(stageSession.Stage));
			// The stage is marked unlocked and the stats saved as soon as its session is created.
			_userStats.StageUnlocked(stageSession.Stage);
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
			// These subscriptions end the game through HandleGameOver when thrust or time runs
			// out.
			StageSession.ThrustDepleted += HandleThrustDepleted;
			StageSession.TimeDepleted += HandleTimeDepleted;
			if (ActiveStage.IsTutorial)
				_tutorialManager.Init(this);
		}

		private void HandleRunningSession(IStageSession session, float deltaTime)
		{
			// While the tutorial controls the scene or arrivers are leaving, input is ignored and
			// the lift gets no movement call.
			if (_tutorialManager.IsControllingScene || _waitingForArrivers)
			{
				return;
			}
			var lift = session.Lift;
			_actionTime += deltaTime;
			ILevel activeLevel = null;
			// Picks the first level whose height is within DockingDistance of the lift: with a
			// distance of 0.5, a lift at 10.3 selects a level at 10 but not one at 11.
			foreach (var level in StageSession.CurrentObjective.Levels)
			{
				if (Mathf.Abs(lift.YPosition - level.YPosition) > _liftConstants.DockingDistance)
					continue;
				activeLevel = level;
				break;
			}
			// A limited lift restarts the action time every frame, so movement calls always
			// receive zero.
			if (lift.IsLimited)
			{
				_actionTime = 0;
			}
			var input = _currentInput;
			// A lift that cannot undock is treated as having no input, so it keeps docking or
			// idling.
			if (!lift.CanUndock)
			{
				input = MoveInput.None;
			}
			switch (input)
			{
				// Moving up or down costs thrust equal to the frame time.
				case MoveInput.Up:
					session.ConsumeThrust(deltaTime);
					lift.GoUp(_actionTime, deltaTime);
					break;
				case MoveInput.Down:
					session.ConsumeThrust(deltaTime);
					lift.GoDown(_actionTime, deltaTime);
					break;
				// With no input the lift docks when a level is in range and it is not yet docked,
				// otherwise idles; a docked lift gets no call.
				default:
					if (activeLevel != null && !lift.IsDocked)
					{
						lift.Dock(activeLevel, _actionTime, deltaTime);
					}
					else if(!lift.IsDocked)
					{
						lift.HandleNoInput(_actionTime, deltaTime);
					}
					break;
			}
		}

		/// <summary>
		/// After completion the lift moves freely without thrust cost or docking, until it is
		/// hidden.
		/// </summary>
		private void HandleCompletedSession(IStageSession session, float deltaTime)
		{
			var lift = session.Lift;
			_actionTime += deltaTime;
			if (_waitingForArrivers || lift.IsHidden)
			{
				return;
			}
			switch (_currentInput)
			{
				case MoveInput.Up:
					lift.GoUp(_actionTime, deltaTime);
					break;
				case MoveInput.Down:
					lift.GoDown(_actionTime, deltaTime);
					break;
				default:
					lift.HandleNoInput(_actionTime, deltaTime);
					break;
			}
		}

		private void HandleDesktopInput()
		{
			// R wipes all user data through ResetUserStats.
			if (Input.GetKeyDown(KeyCode.R))
			{
				ResetUserStats();
			}
			if (Input.GetKeyDown(KeyCode.Space))
			{
				Pause();
			}
			// B restarts the color swap, the same as a color-swap pickup.
			if (Input.GetKeyDown(KeyCode.B))
			{
				StopCoroutine(SwapPlatformColorsAsync);
				StartCoroutine(SwapPlatformColorsAsync);
			}

			// Pressing or releasing an arrow resets the input and action time; a held arrow then
			// sets the direction every frame, with Up winning when both are held.
			if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))
			{
				ResetMove();
			}
			else if (Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow))
			{
				ResetMove();
			}

			if (Input.GetKey(KeyCode.UpArrow))
			{
				RequestUpMove();
			}
			else if (Input.GetKey(KeyCode.DownArrow))
			{
				RequestDownMove();
			}

			// S or more than two touches completes the objective for debugging, at most once every
			// 4 seconds; when paused it shows an ad instead, and a failed ad opens a popup.
			if (Input.GetKeyDown(KeyCode.S) || Input.touchCount > 2)
			{
				if (Time.time > _debugTimeSinceObjectiveCompleted + 4f)
				{
					if (StageSession.IsPaused)
					{
						Singleton<AdsManager>.Instance.ShowAd(StageSession, (relatedSession, result) =>
						{
							if (result != ShowResult.Finished)
							{
								var popup = _screenManager.ShowPopup<GenericPopup>();
								popup.Init(ScriptLocalization.Popups.AdsFailedHead, ScriptLocalization.Popups.AdsTFailedext,
									null, ScriptLocalization.Popups.IAPSuccessButton);
								return;
							}
							Log("Ad display finished.");
						}, true);
					}
					else
					{ 
						// Passing IsLastObjective as the debug flag completes the whole stage when
						// this is the stage's last objective.
						HandleObjectiveCompleted(StageSession.CurrentObjective.IsLastObjective);
					}
					_debugTimeSinceObjectiveCompleted = Time.time;
				}
			}

			if (Input.GetKeyDown(KeyCode.M))
			{
				AddDebugCoins(3);
			}

			// Keys 1 to N spawn the pickup of holder N−1 immediately; the holders come from
			// HandlePickupsAsync, which assigns them to the session.
			for (var i = 1; i <= StageSession.Stage.AvailablePickups.Length; i++)
			{
				if (Input.GetKeyDown(i.ToString()))
				{
					var pickupHolder = StageSession.PickupHolders[i-1];
					var pickup = pickupHolder.Pickup;
					StartCoroutine(CreatePickup(ContentManager.Pickups.Constants, pickup, pickupHolder));
				}
			}

			HandleDebugInput();
		}

		private void HandleDebugInput()
		{
			// T marks the tutorial as done and drops the session; PageUp starts a new session from
			// the default start stage.
			if (Input.GetKeyDown(KeyCode.T))
			{
				SkipTutorial();
				_session = null;
			}
			else if (Input.GetKeyDown(KeyCode.PageUp))
			{
				CreateNewValdaroSession(null);
			}
		}

		private void HandleTimeDepleted()
		{
			HandleGameOver(FailReason.TimeDepleted);
		}

		private void HandleThrustDepleted()
		{
			// The lift is told first, then the game-over path runs.
			ActiveLift.ThrustDepleted();
			HandleGameOver(FailReason.ThrustDepleted);
		}

		private void HandleLiftUndocked(ILift lift, ILevel level)
		{
			// Listeners are told about the undock before the level handles it.
			LiftUndocked.SafeInvoke(lift, level);
			level.Undock();
		}

		private void HandleLiftDocked(ILift lift, ILevel level)
		{
			// Docks within the first second of an objective produce no vibration.
			if (StageSession.CurrentObjective.ElapsedTime > 1f)
			{
				TriggerHapticFeedback(iOSHapticFeedback.iOSFeedbackType.impactMedium);
			}
			LiftDocked.SafeInvoke(lift, level);
			// The arrivers are copied to an array because they are enumerated several times below;
			// with none, docking has no further effect.
			var arrivers = level.Dock(lift).ToArray();
			if (!arrivers.Any())
				return;
			StageSession.ConfirmArrivers(arrivers, level);
			PassengersSaved.SafeInvoke(new PassengerSavedData(StageSession, arrivers));
			// Input stays blocked until these passengers have walked away from the lift.
			StartCoroutine(WaitForPassengersToExit, arrivers);
			// Completing every requirement finishes the objective; otherwise progress is saved
			// without finishing it.
			if (StageSession.CurrentObjective.HasAllRequirementsFulfilled)
			{
				HandleObjectiveCompleted();
			}
			else
			{ 
				UpdateUserProgression(false);
			}
		}

		private void HandleObjectiveCompleted(bool debugCompleteStage = false)
		{
			// Pickups and the objective's coroutines are cleared before deciding between stage and
			// objective completion.
			ResetObjective();
			if (StageSession.IsCompleted || debugCompleteStage)
			{
				HandleStageCompleted();
			}
			else
			{
				var data = new ObjectiveCompletedData(StageSession, false);
				StageSession.FinishObjective(data);
				ObjectiveCompleted.SafeInvoke(data);
			}
		}

		/// <summary>
		/// Same as a normal objective completion but with the skipped flag set, and it never
		/// completes the stage.
		/// </summary>
		private void HandleObjectiveSkipped()
		{
			ResetObjective();
			var data = new ObjectiveCompletedData(StageSession, true);
			StageSession.FinishObjective(data);
			ObjectiveCompleted.SafeInvoke(data);
		}

		private IEnumerable<Stage> PrepareStages()
		{
			return PrepareStages(out var _, null);
		}

		/// <summary>
		/// Returns the stages still to play, and through stagesCompleted the ones before the start
		/// point. Example: for [T1, T2, A, B, C] with two tutorial stages and the tutorial done,
		/// the start index is 2, completed is [T1, T2] and [A, B, C] is returned.
		/// </summary>
		private IEnumerable<Stage> PrepareStages(out IEnumerable<Stage> stagesCompleted, Stage startStage)
		{
			Log("PrepareStages", true);
			stagesCompleted = Enumerable.Empty<Stage>();
			// In debug builds the single debug stage replaces the whole list and nothing counts as
			// completed.
			if (Debug.isDebugBuild && _stageSource == StageSource.DebugStage)
			{
				return new Stage[] { _debugStage };
			}
			var isFromStageLib = _stageSource == StageSource.DebugLibrary;

			var lib = Debug.isDebugBuild && isFromStageLib && _debugStageLibrary != null ? _debugStageLibrary : ContentManager.Stages;
			var list = lib.Stages;
			var tutorialStageCount = list.Count(s => s.IsTutorial);
			// Since it is easier to just start after the tutorial on the game start than to save checkpoint data
			// we just force-start -after- the tutorial if it has been completed once, even if checkpoint is set to disabled.
			var startAtIndex = _userStats.HasCompletedTutorial ? tutorialStageCount : 0;
			// Find the last or original start point - either when switching to resume or restart.
			if (_lastBuiltStage != null && _gameConstants.CheckpointMode != CheckpointMode.Disabled)
			{
				// Both checkpoint modes resume at the stage recorded by BuildObjective.
				switch (_gameConstants.CheckpointMode)
				{
					case CheckpointMode.StartOfObjective:
					case CheckpointMode.StartOfStage:
						startAtIndex = list.IndexOf(_lastBuiltStage ?? startStage);
						break;
				}
			}
			else if (startStage != null)
			{
				// Without a checkpoint, an explicit start stage overrides the after-tutorial
				// start.
				startAtIndex = list.IndexOf(startStage);
			}
			if (startAtIndex > 0)
			{
				stagesCompleted = list.GetRange(0, startAtIndex);
			}
			// A stage not found in the list gives −1, which is raised to 0, so the full list is
			// played and nothing counts as completed.
			if (startAtIndex < 0)
			{
				startAtIndex = 0;
			}
			var count = (list.Count - startAtIndex);
			var range = list.GetRange(startAtIndex, count).ToArray();
			// Debug-ignored stages take precedence; the user's ignored stages apply only when the
			// debug list is empty or this is not a debug build.
			if (Debug.isDebugBuild && _debugIgnoredStages.Any())
			{
				range = range.Where(s => !_debugIgnoredStages.Contains(s.Id)).ToArray();
			}
			else if (Settings.HasIgnoredStages)
			{
				range = range.Where(s => !Settings.IgnoredStages.Contains(s.Id)).ToArray();
			}
			return range;
		}

		private void HandleStageCompleted()
		{
			Log("HandleStageCompleted", true);
			// A gift is looked up only when the stage names one, and it is attached to the scene's
			// gift item only when both exist; collecting that item ends the outro through
			// HandleOutroCompleted.
			var gift = !ActiveStage.GiftId.HasValue() ? null : ContentManager.Gifts.GetItemById(ActiveStage.GiftId);
			var giftItem = FoxBase.GetObject<GiftItem>();
			if (giftItem != null && gift != null)
			{
				giftItem.Setup(gift);
				giftItem.PickupCollected += HandleOutroCompleted;
			}
			var stageCompletedData = new StageCompletedData(Session, giftItem);
			StageCompleted.SafeInvoke(stageCompletedData);
			StageSession.FinishStage(stageCompletedData);
			// Completion counts as a finished objective, so stage unlocks and score records are
			// applied.
			UpdateUserProgression(true);
		}

		public void PrepareForNextStage()
		{
			Log("PrepareForNextStage", true);
			// Keeps the overall session and replaces only the stage session, unless the whole
			// session is completed.
			ResetGame(false);
		}

		private IEnumerator WaitForPassengersToExit(IPassenger[] arrivers)
		{
			_waitingForArrivers = true;
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame(); // Need to wait two frames before the visuals know that they shouldn't run.
			// Note: we wait for the passengers to at least be away from the lift doors before we serve a new objective to make sure
			// Any passenger reference is removed.
			while (arrivers.Any(p => {
				// A passenger whose visual is destroyed no longer blocks; otherwise it blocks
				// while within 1.1 units of the centre on its own side, so a left-side passenger
				// at −0.5 blocks and one at −1.2 does not.
				if (p.Visual.IsDestroyed)
				{
					return false;
				}
				if (p.Platform.IsLeftSide && p.XPosition > -1.1f)
				{
					return true;
				}

				return !p.Platform.IsLeftSide && p.XPosition < 1.1f;
			}))
			{
				yield return null;
			}
			_waitingForArrivers = false;
		}

		/// <summary>
		/// Runs one objective: sets up the lift, waits for the transition and the running state,
		/// starts pickups, then spawns passengers until no requirement needs more. Stopped by
		/// ResetObjective or replaced by a restart.
		/// </summary>
		private IEnumerator HandleGameAsync()
		{
			// --- Lift Setup ---
			SetupCurrentLift();

			var objectiveSession = StageSession.CurrentObjective;
			var objective = objectiveSession.Objective;
			var requirements = objectiveSession.Requirements;

			var passengerNumber = 1;

			// --- Objective Setup ---
			VisualsHandler.RunObjectiveTransition(StageSession, prevObjective => StageSession.DestroyPreviousIfNeeded(prevObjective));
			while (VisualsHandler.IsInTransition)
			{
				yield return null;
			}

			// A revived objective keeps its lift state.
			if (!StageSession.CurrentObjective.WasRevived)
			{
				ActiveLift.PrepareForNewObjective();
			}
			// Counts passengers spawned per requirement, keyed by UniqueId and starting at zero.
			var passengerCounts = new Dictionary<string, int>();
			foreach (var req in requirements)
			{
				passengerCounts[req.UniqueId] = 0;
			}

			// ReSharper disable once AccessToModifiedClosure - We want the updated value after the wait.
			while (!StageSession.IsRunning)
			{
				yield return null;
			}

			// Start handling pickups now that we're running.
			if (ActiveStage.AllowPickups)
			{
				StartCoroutine(HandlePickupsAsync);
			}

			var allLevels = StageSession.CurrentObjective.Levels;
			var allPlatforms = allLevels.SelectMany(l => l.Platforms).ToArray();
			// defaultWeight is read here but not used further in this method.
			var defaultWeight = _gameConstants.DefaultObjectiveWeight;
			var minSpawnInterval = objective.PassengerIntervalMin.ApplyDifficulty();
			var maxSpawnInterval = objective.PassengerIntervalMax.ApplyDifficulty();

			// --- Main Spawn loop ---
			StageSession.StartObjective(objectiveSession);
			ObjectiveStarted.SafeInvoke(objectiveSession);

			while (true)
			{
				yield return new WaitForGameRunning(StageSession);
				// Note: since the CanSpawnPassenger check uses the amount of requirements completed, we know that the objective fails if we can't spawn more unless the player
				// gives up actively, in that case the loop is canceled by destroying the level.
				// Determine which requirements have remaining platforms or passengers to be generated.
				// We need this to be able to verify when we have nothing left to do.
				var remainingReqs = requirements
					.Where(r => !r.IsFulfilled(objectiveSession.Arrivers) && r.PassengersGenerated < 0 || passengerCounts[r.UniqueId] < r.PassengersGenerated)
					.ToArray();
				var activeReqs = remainingReqs.Where(r => r.IsAvailable(objectiveSession.ElapsedTime) && objectiveSession.CanSpawnPassenger(r)).ToArray();
				// When no requirement remains, the objective is told spawning is complete and the
				// loop ends.
				if (!remainingReqs.Any())
				{
					objectiveSession.InstantiationComplete();
					Log("Done generating passengers", true);
					break;
				}
				// When nothing can spawn now, it waits while every remaining requirement is still
				// unavailable by time, then re-evaluates.
				if (!activeReqs.Any())
				{
					while (remainingReqs.All(r => !r.IsAvailable(objectiveSession.ElapsedTime)))
					{
						yield return null;
					}
					continue;
				}

				if (_isSwappingColors)
				{
					while (_isSwappingColors)
					{
						yield return null;
					}

					continue;
				}

				var currentRequirement = activeReqs.GetRandomElement();
				var passengerProfile = PassengerLibrary.PassengerColors.First(c => c.Id == currentRequirement.PassengerColorId);
				// An empty type id falls back to the "Normal" passenger type.
				var selectedTypeId = string.IsNullOrEmpty(currentRequirement.PassengerTypeId) ? "Normal" : currentRequirement.PassengerTypeId;
				var passengerType = PassengerLibrary.PassengerTypes.First(c => c.Id == selectedTypeId);
				var visuals = ActiveStage.GetVisualsForType(passengerType.Id);
				// Free platforms exclude levels that already show this passenger's color.
				var freePlatforms = allLevels
					.Where(l => !l.HasColorPresent(passengerProfile))
					.SelectMany(l => l.Platforms)
					.Where(p => p.IsAvailable)
					.ToArray();
				// Note: it's verified that the passenger can actually spawn
				// on the platform on the CanSpawn check.
				passengerCounts[currentRequirement.UniqueId]++;

				var passengerNumberOfType = passengerCounts[currentRequirement.UniqueId];
				var continuousFixedPlacement =
					currentRequirement.FixedPassengerPlacements.FirstOrDefault(f => f.UseForAllPassengers);
				IPlatform selectedPlatform;
				// A placement flagged for all passengers applies to every spawn; otherwise the Nth
				// passenger of a requirement uses its Nth fixed placement. With two placements,
				// passengers 1 and 2 are placed and the third goes to a random free platform.
				if (continuousFixedPlacement != null || passengerNumberOfType <= currentRequirement.FixedPassengerPlacements.Count)
				{
					var fixedPlacement = continuousFixedPlacement ?? currentRequirement.FixedPassengerPlacements[passengerNumberOfType - 1];
					selectedPlatform = allPlatforms.FirstOrDefault(p => p.Level == fixedPlacement.Level && p.IsLeftSide == fixedPlacement.IsLeftSide);
					if (selectedPlatform == null)
					{
						// A fixed placement with no matching platform throws, which ends this
						// coroutine.
						throw new InvalidOperationException($"Could not find a platform on level {fixedPlacement.Level}, {(fixedPlacement.IsLeftSide ? "left" : "right")} side.");
					}
				}
				else
				{
					if (!freePlatforms.Any())
					{
						_logger.LogWarning("No free platforms available, please overlook the current objective configuration. If this occurs often on this objective, look over the spawn frequency.");
						// This wait uses real seconds rather than game seconds.
						yield return new WaitForSeconds(1);
						continue;
					}
					selectedPlatform = freePlatforms.GetRandomElement();
				}
				// Whatever platform we have selected we can use it to spawn the passenger.
				var passenger = selectedPlatform.CreatePassenger(passengerProfile, passengerType, visuals, passengerNumber);
				passenger.Died += HandlePassengerDied;
				PassengerSpawned.SafeInvoke(new PassengerSpawnedData(StageSession, passenger, selectedPlatform, passengerNumber));
				// passengerNumber runs across all requirements of the objective, starting at 1.
				passengerNumber++;
				passenger.StartObjective(objectiveSession);
				objectiveSession.PassengerSpawned(passenger);
				if (minSpawnInterval <= 0)
				{
					// Weighted objectives spawn everyone on start..
					continue;
				}

				// Wait before we spawn another passenger.
				var waitTime = Random.Range(minSpawnInterval, maxSpawnInterval);
				yield return new WaitForGameSeconds(StageSession, waitTime, () => objectiveSession.HasAnyActivePassenger());
			}
		}

		private IEnumerator HandlePickupsAsync()
		{
			var constants = ContentManager.Pickups.Constants;
			var session = StageSession;
			// Holders are ordered by average spawn frequency, highest first, and stored on the
			// session, where the debug number keys also read them.
			var pickups = ContentManager.Pickups.Where(p => ActiveStage.AvailablePickups.Contains(p.Id))
				.OrderByDescending(p => p.SpawnFrequency.Average)
				.Select(p => new PickupHolder(p))
				.ToArray();
			session.PickupHolders = pickups;
			_currentPickupItems.Clear();
			while (true)
			{
				yield return new WaitForGameSeconds(StageSession, 1);
				// Near the end of a timed session, where remaining seconds are at or below
				// MinSecondsRemainingForTimeSpawn, the flag passed to CanSpawn changes which
				// pickups are eligible.
				var useOnlyTimePickups = session.HasTimeLimit && session.RemainingTimeInSeconds <= constants.MinSecondsRemainingForTimeSpawn;
				var availableSpawns = pickups.Where(s => s.CanSpawn(StageSession, useOnlyTimePickups)).ToArray();
				if (availableSpawns.Length <=0)
					continue;
				
				// Randomly select a spawner.
				var chosenPickup = availableSpawns.GetRandomElement();

				// Wait for a random amount of frequency.
				var pickup = chosenPickup.Pickup;
				// The pickup appears after a random delay within its frequency span, and
				// eligibility is checked again afterwards.
				var delay = Random.Range(0, pickup.SpawnFrequency.Span);
				Log($"Spawning {pickup.Id} in {delay} seconds.");
				yield return new WaitForGameSeconds(StageSession, delay);

				// Verify that we are still allowed to spawn before we spawn it.
				if (!chosenPickup.CanSpawn(StageSession, useOnlyTimePickups))
				{
					Log($"Aborting spawn of {pickup.Id} as it's not valid anymore after the delay.");
					continue;
				}
				// Spawning runs inline, then the loop waits while the scene holds the maximum
				// number of pickups before the minimum gap between pickups.
				yield return CreatePickup(constants, pickup, chosenPickup);
				while (_currentPickupItems.Count >= ActiveStage.MaxSimultaneousPickups)
				{
					yield return null;
				}
				yield return new WaitForGameSeconds(StageSession, constants.MinTimeBetweenPickups, constants.MinSecondsRemainingForTimeSpawn);
			}
		}

		private IEnumerator CreatePickup(PickupConstants constants, IPickup pickup, PickupHolder chosenPickup)
		{
			var cameraBounds = StageSession.GameCamera.CalcViewBounds(StageSession.CurrentObjective.Objective.CameraSizeOffset);
		
			// The spawn band is a fraction of the camera view: with yMin 0, height 20 and limits
			// 0.2 to 0.8 it spans 4 to 16.
			var minYPos = cameraBounds.yMin + cameraBounds.size.y * constants.SpawnAreaLimits.Min;
			var maxYPos = cameraBounds.yMin + cameraBounds.size.y * constants.SpawnAreaLimits.Max;
			// Find distance of lift to either top or bottom, and spawn to that side.
			var liftCenter = cameraBounds.center.y - ActiveLift.Bounds.size.y / 2f;
			// The band is cut on the lift's side: a lift at 12 above the centre with a minimum
			// distance of 3 caps the top at 9, giving 4 to 9; a lift below the centre raises the
			// bottom instead.
			if (ActiveLift.YPosition > liftCenter)
			{
				maxYPos = ActiveLift.YPosition - constants.MinDistanceToLift;
			}
			else
			{
				minYPos = ActiveLift.YPosition + constants.MinDistanceToLift;
			}
			var yPos = Random.Range(minYPos, maxYPos);
			// Prevent spawning directly on top of other pickups.
			if (_currentPickupItems.Count > 0)
			{
				// Only the first tracked pickup is compared. A new Y closer than the minimum
				// distance is pushed away from it, so with the other at 6, a draw of 7 and a
				// distance of 2 it becomes 8; a result outside the band cancels this spawn.
				var otherPickup = _currentPickupItems.FirstOrDefault();
				if (otherPickup != null)
				{
					var newPos = yPos;
					var otherPos = otherPickup.YPosition;
					var diff = Mathf.Abs(otherPos - yPos);
					if (diff < constants.MinDistanceBetweenPickups)
					{
						if (yPos > otherPos)
						{
							newPos = otherPos + constants.MinDistanceBetweenPickups;
						}
						else
						{
							newPos = otherPos - constants.MinDistanceBetweenPickups;
						}
					}
					if (newPos < minYPos || newPos > maxYPos)
					{
						yield break;
					}
					yPos = newPos;
				}
			}
			var pos = new Vector3(0, yPos, 0);
			
			// Pickups always spawn at X 0.
			var pickupObj = Instantiate(pickup.Prefab, pos, Quaternion.identity);
			var pickupItem = FoxBase.GetInterface<IPickupItem>(pickupObj.transform);
			pickupItem.PickupCollected += PickupCollected;
			pickupItem.PickupExpired += PickupExpired;
			pickupItem.Setup(pickup);
			_currentPickupItems.Add(pickupItem);
			// The first sighting of a pickup type raises NewPickupSpawned and saves the stats.
			if (!_userStats.HasSeenPickup(pickup))
			{
				NewPickupSpawned.SafeInvoke(pickup);
				_userStats.PickupSeen(pickup);
				this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
			}
			chosenPickup.Spawn(StageSession.ElapsedTime, pickupItem);
		}

		private IEnumerator HandleReviveAsync(ReviveMethod method)
		{
			// The revive waits for the end of the frame, then a new lift, if one came with the
			// revive, gets its handlers through SetupCurrentLift.
			yield return new WaitForEndOfFrame();
			var data = new ReviveData(method, StageSession);
			StageSession.Revive(data);	
			SessionRevived.SafeInvoke(StageSession);
			if (data.HasNewLift)
			{
				SetupCurrentLift();
			}
		}

		private IEnumerator HandleRestartAsync()
		{
			// Give the previous visual destroy calls a chance to trigger.
			yield return new WaitForEndOfFrame();
			StageSession.Restart();
			StartCoroutine(HandleGameAsync);
			SessionRestarted.SafeInvoke(StageSession);
		}

		private void HandleOutroCompleted(IGift gift, GiftPickupEventData giftPickupEventData)
		{
			// In both branches the gift is applied immediately; only the StageOutroCompleted event
			// waits for CollectDelay.
			if (giftPickupEventData.CollectDelay > 0f)
			{
				StageSession.OutroCompleted(gift, giftPickupEventData);
				HandleGift(gift, giftPickupEventData);
				StartCoroutine(MiscExtensions.DelayInvoke(() => StageOutroCompleted.SafeInvoke(new StageOutroCompletedData(Session)), giftPickupEventData.CollectDelay));
			}
			else
			{
				StageSession.OutroCompleted(gift, giftPickupEventData);
				HandleGift(gift, giftPickupEventData);
				StageOutroCompleted.SafeInvoke(new StageOutroCompletedData(Session));
			}
		}

		#endregion

		#region Pickup Handling

		private void PickupExpired(IPickup pickup)
		{
			// Items are matched by reference to their pickup, and expired items simply stop being
			// tracked.
			var pickupItem = _currentPickupItems.FirstOrDefault(i => ReferenceEquals(i.Pickup, pickup));
			if (pickupItem != null)
			{
				_currentPickupItems.Remove(pickupItem);
			}
		}

		private void PickupCollected(IPickup pickup, PickupEventData pickupEventData)
		{
			Log(string.Format("Picked up: {0}", pickup), true);
			var pickupItem = _currentPickupItems.FirstOrDefault(i => ReferenceEquals(i.Pickup, pickup));
			// PickupConfirmed, and so the pickup's effects, fires only when the item is still
			// tracked; once removed, a later collect applies nothing.
			if (pickupItem != null)
			{
				_currentPickupItems.Remove(pickupItem);
				PickupConfirmed.SafeInvoke(pickup, pickupEventData);
			}
		}

		private void HandlePickupCollection(IPickup pickup, PickupEventData eventData)
		{
			// A pickup can carry several effects, and each present effect is applied
			// independently.
			if (pickup.ThrustSeconds > 0)
			{
				HandleThrustPickup(pickup, eventData);
			}
			if (pickup.SpeedChangePercentage != 0)
			{
				HandleSpeedChangePickup(pickup, eventData);
			}
			if (pickup.ColorSwap)
			{
				HandleColorSwapPickup(pickup, eventData);
			}
		}

		private void HandleThrustPickup(IPickup pickup, IPickupEventData eventData)
		{
			if (eventData.CollectDelay > 0f)
			{
				// The seconds are captured now; with a delay only the latest delayed coroutine is
				// kept in _pickupCoroutine for ResetObjective to stop.
				var seconds = pickup.ThrustSeconds;
				_pickupCoroutine = StartCoroutine(MiscExtensions.DelayInvoke(() => StageSession.AddThrustTime(seconds), eventData.CollectDelay));
			}
			else
			{
				StageSession.AddThrustTime(pickup.ThrustSeconds);
			}
		}

		private void HandleColorSwapPickup(IPickup pickup, IPickupEventData eventData)
		{
			// Color-swap and speed-change pickups accept only immediate collection and throw on a
			// delayed collect.
			if (eventData.CollectDelay > 0f)
			{
				throw new NotSupportedException();
			}
			// Stopping first makes a second swap restart the sequence instead of running two at
			// once.
			StopCoroutine(SwapPlatformColorsAsync);
			StartCoroutine(SwapPlatformColorsAsync);
		}

		private void HandleSpeedChangePickup(IPickup pickup, IPickupEventData eventData)
		{
			if (eventData.CollectDelay > 0f)
			{
				throw new NotSupportedException();
			}
			StageSession.HandleSpeedChange(pickup);
		}

		#endregion

		#region Passenger Handling

		private void SetupCurrentLift()
		{
			// A stage with a forced lift switches the profile's current lift, and saves it, before
			// the lift is created.
			if (ActiveStage.HasForcedLift && CurrentLiftProfile.Id != ActiveStage.ForcedLiftId)
			{
				Debug.LogWarning("Updating current stage lift as it was not the correct one.");
				SetCurrentLift(ContentManager.Lifts.GetItemById(ActiveStage.ForcedLiftId), true);
			}
			StageSession.CreateLift(StageSession.CurrentObjective);
			// Handlers are removed before being added so they are attached once even when the same
			// lift is set up again.
			ActiveLift.Docked -= HandleLiftDocked;
			ActiveLift.Undocked -= HandleLiftUndocked;
			ActiveLift.DockingStarted -= DockingStarted;
			ActiveLift.DockingAborted -= DockingAborted;
			ActiveLift.Docked += HandleLiftDocked;
			ActiveLift.Undocked += HandleLiftUndocked;
			ActiveLift.DockingStarted += DockingStarted;
			ActiveLift.DockingAborted += DockingAborted;
		}

		private void HandlePassengerDied(IPassenger passenger)
		{
			// Deaths outside the running state are ignored; in an objective with a life limit,
			// reaching zero remaining lives ends the game.
			if (!StageSession.IsRunning)
				return;
			StageSession.PassengerDied(passenger);
			PassengerDied.SafeInvoke();
			if (StageSession.CurrentObjective.Objective.HasLifeLimit && StageSession.CurrentObjective.RemainingLives <= 0)
			{
				HandleGameOver(FailReason.TooManyDead);
			}
		}

		private void HandleGameOver(FailReason reason)
		{
			Log("HandleGameOver", true);
			// Objectives the player cannot fail never raise GameOver.
			if (!StageSession.CurrentObjective.Objective.PlayerCanFail)
			{
				return;
			}
			// Progress is saved as a finished objective before the failure is recorded.
			UpdateUserProgression(true);
			var data = new ObjectiveFailedData(reason, Session);
			StageSession.ObjectiveFailed(data);
			GameOver.SafeInvoke(data);
		}

		private void UpdateUserProgression(bool objectiveIsFinished)
		{
			try
			{
				var hasAnyProgressionChanged = false;
				// A floor record counts only outside tutorial stages and when the highest floor
				// with arrivers beats the stored record.
				var hasSetNewFloorRecord = !StageSession.Stage.IsTutorial && StageSession.HighestFloorWithArrivers > RecordFloor;
				// Stage unlocks, completion and the high score are applied only when the stage
				// session is completed and this call finishes an objective.
				if (StageSession.IsCompleted && objectiveIsFinished)
				{
					StageSession.UnlockedPassengers = _userStats.UnlockPassengers(StageSession.Stage.PassengersToUnlock.ToArray());
					StageSession.UnlockedPassengerVariations = _userStats.UnlockPassengerVariations(StageSession.Stage.PassengerVariationsToUnlock.ToArray()).Select(v => ContentManager.Passengers.PassengerVisualVariations.First(pv => pv.Id == v)).ToList();
					_userStats.StageCompleted(StageSession.Stage);
					hasAnyProgressionChanged = true;
					var hasSetNewScore = !StageSession.Stage.IsTutorial && _session.Score > RecordScore && objectiveIsFinished;
					if (hasSetNewScore)
					{
						_logger.LogInfo($"New high score detected: {_session.Score}, has leaderboard service available: {_leaderboardService.IsAvailable}");
						_userStats.HighestScore = _session.Score;
						// A new high score is posted to the leaderboard only when the service is
						// available; otherwise it is only stored locally.
						if (_leaderboardService.IsAvailable)
						{
							_leaderboardService.PostScore(_session.Score, null);
						}
					}
				}
				if (hasSetNewFloorRecord)
				{
					var newFloor = StageSession.HighestFloorWithArrivers;
					Log($"Progression changed to {newFloor}", false);
					hasAnyProgressionChanged = true;
					_userStats.HighestFloor = newFloor;
					_userStats.HasNewRecord = true;
					NewHighestFloorAchieved.SafeInvoke();
					// Each floor notification is shown once: it pauses the game without the pause
					// panel, opens the record screen and is consumed.
					var notification = _showProgressNotifications.GetNotification(newFloor);
					// Make sure that we show the congrats dialog.
					if (notification != null && !notification.HasBeenConsumed)
					{
						Pause(false);
						var newFloorRecordPanel = _screenManager.ShowScreen<NewFloorRecordPanel>();
						newFloorRecordPanel.Init(notification.TriggerValue);
						_showProgressNotifications.ConsumeQueuedNotification(notification);
					}
				}

				// The stats are written and ProgressChanged raised only when something changed.
				if (!hasAnyProgressionChanged)
					return;
				this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
				ProgressChanged.SafeInvoke(_userStats);
			}
			catch (Exception e)
			{
				_logger.LogError("Something went wrong when changing the user progression: {0}\n{1}", e.Message, e.StackTrace);
				// Any error here is logged and reported through Unity User Reporting, configuring
				// a client with a default configuration first when none exists.
				if (Unity.Cloud.UserReporting.Plugin.UnityUserReporting.CurrentClient == null)
				{
					var config = new Unity.Cloud.UserReporting.Client.UserReportingClientConfiguration();
					Unity.Cloud.UserReporting.Plugin.UnityUserReporting.Configure(config);
				}
				var msg = $"Something went wrong when changing the user progression. StageSession.IsCompleted = {StageSession.IsCompleted}, objectiveIsFinished = {objectiveIsFinished}, UnlockedPassengers null = {StageSession.UnlockedPassengers == null}.\nException: {e.Message}\n{e.StackTrace}";
				Unity.Cloud.UserReporting.Plugin.UnityUserReporting.CurrentClient.LogEvent(Unity.Cloud.UserReporting.UserReportEventLevel.Error, msg);
			}
		}

		public bool TrySaveCheckpoint(Stage stage)
		{
			// A tutorial checkpoint is free and always resets the checkpoint to "Gold Mine".
			if (stage.IsTutorial)
			{
				_userStats.CheckpointStage = "Gold Mine";
				this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
				return true;
			}
			// On either failed check nothing is charged or saved and the checkpoint stays
			// unchanged.
			var cost = stage.CheckpointCost;
			if (!_coinManager.CanAffordCost(cost))
			{
				return false;
			}
			if (!_coinManager.TryConsumeCost(cost))
			{
				return false;
			}
			_userStats.CheckpointStage = stage.Id;
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
			return true;
		}

		public bool TrySkipObjective(Objective obj)
		{
			// Only charges the skip cost and saves the profile; this method does not touch the
			// stage session.
			var cost = obj.SkipCost;
			if (!_coinManager.CanAffordCost(cost))
			{
				return false;
			}
			if (!_coinManager.TryConsumeCost(cost))
			{
				return false;
			}
			SaveProfile();
			return true;
		}

		private bool TryUpgradeLift(int speedChange, int capacityChange)
		{
			var currentSetup = _profile.CurrentLiftData;
			// Levels are capped before any cost: with a maximum capacity level of 5, capacity 4
			// can go up by one and capacity 5 cannot.
			if (currentSetup.TotalCapacity + capacityChange > _liftConstants.MaxCapacityLevel)
			{
				return false;
			}
			if (currentSetup.TotalSpeed + speedChange > _liftConstants.MaxSpeedLevel)
			{
				return false;
			}
			var speedCost = _liftConstants.GetSpeedUpgradeCost(currentSetup, speedChange);
			var capacityCost = _liftConstants.GetCapacityUpgradeCost(currentSetup, capacityChange);
			var totalCost = speedCost + capacityCost;
			if (!_coinManager.CanAffordCost(totalCost))
			{
				return false;
			}
			// The upgrade is applied before the coins are taken; if taking them fails, the upgrade
			// is undone with the negated changes.
			if (!_profile.TryUpgradeLift(speedChange, capacityChange))
			{
				return false;
			}
			if (!_coinManager.TryConsumeCost(totalCost))
			{
				_profile.TryUpgradeLift(-speedChange, -capacityChange);
				return false;
			}
			SaveProfile();
			// A running session receives the upgraded lift data.
			_session?.SetLiftProfile(_profile.CurrentLift, _profile.CurrentLiftData);

			_analyticsManager.ReportLiftUpgrade(currentSetup, speedChange, capacityChange, totalCost);
			return true;
		}

		#endregion

		#region Local Functionality

		/// <summary>
		/// Format arguments come after the debug flag, so a call with arguments must also pass the
		/// flag; true goes to the debug level, false to info.
		/// </summary>
		private void Log(string message, bool debug = true, params object[] args)
		{
			if (debug)
			{
				_logger.LogDebug(message, args);
			}
			else
			{
				_logger.LogInfo(message, args);
			}
		}

		private void DockingStarted(ILift lift, ILevel level)
		{
			LiftDockingStarted.SafeInvoke(lift, level);
		}

		private void DockingAborted(ILift lift, ILevel level)
		{
			LiftDockingAborted.SafeInvoke(lift, level);
		}

		private void ResetGame(bool resetSession, float delay = 0f, Action callback = null, bool isRestart = false)
		{
			// All teardown is wrapped in one action so it can run now or after a delay.
			var action = new Action(() =>
			{
				StopCoroutine<IPassenger[]>(WaitForPassengersToExit);
				ResetObjective();
				// Visuals are prepared before the stage session they belong to is destroyed.
				VisualsHandler.PrepareForStageDestroy(StageSession);
				// Cleanup game session
				StageSession.Destroy();
				// Cleanup valdaro session
				if (resetSession)
				{
					SessionDestroyed.SafeInvoke(_session, isRestart);
					// A plain quit clears the remembered stage; a restart follows the checkpoint
					// mode: Disabled clears both, StartOfObjective remembers the current objective
					// for the next stage session, StartOfStage keeps the stage.
					if (!isRestart)
					{
						_lastBuiltStage = null;
					}
					else
					{
						switch (_gameConstants.CheckpointMode)
						{
							case CheckpointMode.Disabled:
								_lastBuiltStage = null;
								_lastPlayedObjective = null;
								break;
							case CheckpointMode.StartOfObjective:
								_lastPlayedObjective = _session.CurrentStage.CurrentObjective.Objective;
								break;
							case CheckpointMode.StartOfStage:
								break;
						}
					}
					_session = null;
				}
				else
				{
					// Without a session reset the next stage session is created at once, unless
					// the whole session is already completed.
					if (!_session.IsCompleted)
					{
						CreateNewStageSession();
					}
				}

				// The visuals reset uses the first stage PrepareStages now gives, which depends on
				// the remembered stage set just above.
				VisualsHandler.ResetVisuals(Session, PrepareStages().First());
				callback.SafeInvoke();
			});
			
			// A delay of about zero runs the teardown synchronously, so the callback runs before
			// ResetGame returns.
			if (Mathf.Approximately(delay, 0))
			{
				action.Invoke();
			}
			else
			{
				this.Delay(delay, action);
			}
		}

		private void ResetObjective()
		{
			// Cleanup pickups.
			foreach (var pickup in _currentPickupItems.ToArray())
			{
				pickup.Expire();
			}
			if (_pickupCoroutine != null)
			{
				StopCoroutine(_pickupCoroutine);
			}
			StopCoroutine(HandleGameAsync);
			StopCoroutine(HandlePickupsAsync);
			StopCoroutine(SwapPlatformColorsAsync);
			// The flag is cleared here because a stopped swap never reaches its own reset.
			_isSwappingColors = false;

			// Clearing the input stops the lift from continuing a held move into the next
			// objective.
			_currentInput = MoveInput.None;
		}

		private void HandleGift(IGift gift, GiftPickupEventData eventData)
		{
			var newLift = _profile.CollectGift(gift);
			// The new lift becomes current only when the gift asks for it and the profile holds
			// it; tutorial completion and its checkpoint are recorded only in that branch.
			if (newLift != null && gift.SetAsCurrentLift)
			{
				var newUserLift = _profile.GetLift(newLift.Id);
				if (newUserLift != null)
				{
					SetCurrentLift(newLift, true);
				}
				if (!_userStats.HasCompletedTutorial)
					if (StageSession.IsCompleted && StageSession.Stage.IsTutorial)
					{
						_userStats.HasCompletedTutorial = true;
						TrySaveCheckpoint(StageSession.Stage);
						this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
					}
			}
			GiftClaimed.SafeInvoke(gift, eventData);
			SaveProfile();
			// Coins are reported doubled when the gift was doubled: 50 becomes 100.
			var coins = gift.AwardedCoins * ((eventData.WasDoubled)? 2 : 1);
			_analyticsManager.ReportCoinGiftClaim(coins, this.StageSession.Stage);
		}

		private IEnumerator ResumeAsync()
		{
			// Wait for transition to be complete, else the user might trigger at wrong time.
			while (VisualsHandler.IsInTransition)
			{
				yield return null;
			}
			StageSession.Resume();
		}

		#endregion

		#region External API

		public void EnsureRemovedFromLists(IPickupItem pickupItem)
		{
			// Removes the tracked item sharing this pickup, freeing a slot for the spawn cap.
			var pickup = _currentPickupItems.FirstOrDefault(i => i.Pickup == pickupItem.Pickup);
			if (pickup != null)
			{
				_currentPickupItems.Remove(pickup);
			}
		}

		public void CollectGift()
		{
			EndOfLevelGiftCollected.SafeInvoke();
		}

		public void BuildObjective(IStageSession stageSession, IObjectiveSession session, bool isPending)
		{
			var stage = stageSession.Stage;
			var objective = session.Objective;
			var levelHeight = ContentManager.Stages.Constants.LevelHeight;
			var visuals = stage.Visuals;
			var objectiveId = objective.Id;
			// Only the last floor of the stage's last objective uses the special platforms.
			var isLastObjective = stage.Objectives.Last() == objective;

			var objectiveRoot = new GameObject(objective.Id).transform;
			objectiveRoot.parent = VisualsHandler.LevelParent;
			session.RootObject = objectiveRoot;

			var previousObjective = stageSession.GetPreviousObjective(session);
			if (previousObjective != null)
			{
				// Each objective is stacked above the previous one: its fixed movement, or its
				// floor count times the level height, plus the previous offset. Five floors of
				// height 2 on an offset of 10 give 20.
				var offsetDistance = previousObjective.HasFixedMovement ? previousObjective.Objective.FixedTransitionMovement : previousObjective.Objective.NumberOfFloors * levelHeight;
				offsetDistance += previousObjective.RootObjectOffset;
				objectiveRoot.Translate(0, offsetDistance, 0);
			}

			VisualsHandler.BuildStageVisuals(session, stageSession.Stage);

			var levels = session.Levels;
			var colorRule = new NeutralPlatformColor();
			var baseLevelNumber = ContentManager.Stages.GetLevelBaseNumber(stage, objective);
			var baseLevelStart = _gameBounds.yMin + objective.BaseLevelOffset;
			// Predefined platform visuals in the scene are hidden first; ones matching a floor are
			// reused below instead of spawning prefabs.
			var predefinedPlatforms = FoxBase.GetObjects<PlatformVisual>();

			// Make sure all found instances are hidden already.
			foreach (var platform in predefinedPlatforms)
			{
				platform.Hide();
			}
			
			for (var floor = 1; floor <= objective.NumberOfFloors; floor++)
			{
				// Floor N sits at the base start plus (N − 1) level heights: floor 3 with height 2
				// is 4 above the base.
				var targetLevelPos = new Vector3(0, baseLevelStart + (levelHeight * (floor - 1)));
				
				var lookRight = Quaternion.Euler(0, 180, 0);
				var lookLeft = Quaternion.identity;
				var left = Instantiate(_levelPrefab, targetLevelPos, lookRight, objectiveRoot);
				var right = Instantiate(_levelPrefab, targetLevelPos, lookLeft, objectiveRoot);

				var isLastFloor = isLastObjective && floor == objective.NumberOfFloors;
				// Local positions are set again after parenting so the floor lands relative to the
				// objective root.
				right.transform.localPosition = targetLevelPos;
				left.transform.localPosition = targetLevelPos;
				// Level numbers continue from the stage's base number for this objective, so floor
				// 1 is base + 1.
				var levelNumber = baseLevelNumber + floor;

				var platformList = isLastFloor && visuals.SpecialPlatforms.Any() ? visuals.SpecialPlatforms : visuals.NormalPlatforms;
				var hasPlain = platformList.Any();

				// Setup platforms
				var rightPlatform = predefinedPlatforms.FirstOrDefault(p => p.IsPlatform(stage.Id, objectiveId, floor, false));
				if (rightPlatform == null && !hasPlain)
				{
					_logger.LogError("Failed to locate platform on level {0}, right side", floor);
				}
				// A floor without a matching predefined platform gets a random prefab from the
				// list; an error is logged only when the list is empty as well.
				var baseRightPlatformVisual = rightPlatform != null ? rightPlatform.gameObject :  Instantiate(platformList.GetRandomElement());
				var rPlatformVisual = FoxBase.GetInterface<IPlatformVisual>(baseRightPlatformVisual.transform, true);
				
				var leftPlatform = predefinedPlatforms.FirstOrDefault(p => p.IsPlatform(stage.Id, objectiveId, floor, true));
				if (leftPlatform == null && !hasPlain)
				{
					_logger.LogError("Failed to locate platform on level {0}, left side", floor);
				}

				var baseLeftPlatformVisual = leftPlatform != null ? leftPlatform.gameObject : Instantiate(platformList.GetRandomElement());
				var leftPlatformVisual = FoxBase.GetInterface<IPlatformVisual>(baseLeftPlatformVisual.transform, true);
				
				var leftPlatformGame = left.GetComponent<Platform>();
				var rightPlatformGame = right.GetComponent<Platform>();
				// The left platform is set up with direction 1 and the right with −1, both at half
				// the camera's default width.
				leftPlatformGame.Setup(stageSession, colorRule, leftPlatformVisual, 1, floor, levelNumber, _gameCamera.DefaultWidth / 2f);
				rightPlatformGame.Setup(stageSession, colorRule, rPlatformVisual, -1, floor, levelNumber , _gameCamera.DefaultWidth / 2f);

				session.CreateLevel(leftPlatformGame, rightPlatformGame, levelNumber);
			}
			
			SetPlatformColors(session, stage, isPending, colorRule, false);
			
			VisualsHandler.SetupBuiltObjective(session, isPending);

			// This is the stage PrepareStages resumes from under a checkpoint mode.
			_lastBuiltStage = stage;
		}
		
		private void SetPlatformColors(IObjectiveSession session, Stage stage, bool isPending, NeutralPlatformColor neutral, bool autoActivateColor)
		{
			var levels = session.Levels;
			var objective = session.Objective;

			// totalPlatforms is the number of colored platforms all requirements need together.
			var totalPlatforms = session.Requirements.Sum(r => r.PlatformsGenerated);
			var platformsSet = 0;

			// Requirements needing the most platforms choose first, from neutral platforms not
			// under controls on levels without that color, ordered by level.
			foreach(var req in session.Requirements.OrderByDescending(r => r.PlatformsGenerated))
			{
				var ruleColor = PassengerLibrary.PassengerColors.First(c => c.Id == req.PassengerColorId);
				
				for (var i = 0; i < req.PlatformsGenerated; i++)
				{
					var availablePlatforms = levels
						.Where(level => !level.HasColorPresent(ruleColor))
						.SelectMany(level => level.Platforms)
						.Where(platform => !platform.IsUnderControls && platform.ColorProfile.IsNeutral)
						.OrderBy(p => p.Level)
						.ToArray();
					// Running out of candidate platforms makes the objective impossible to build
					// and throws.
					if (availablePlatforms.Length == 0)
					{
						throw new InvalidOperationException($"The current objective (objective {objective.Id}, {stage.Id}) can not be built as there are not enough platforms to accomodate for the color settings.");
					}
					
					// The ith platform of a requirement uses its ith fixed placement when one
					// exists, and throws when no candidate matches it.
					if (req.FixedPlatformPlacements != null && req.FixedPlatformPlacements.Count > i)
					{
						var fixedSetup = req.FixedPlatformPlacements[i];
						var platform = availablePlatforms.FirstOrDefault(p => p.Level == fixedSetup.Level && p.IsLeftSide == fixedSetup.IsLeftSide);
						if (platform == null)
						{
							throw new InvalidOperationException($"Could not find a platform on level {fixedSetup.Level}, {(fixedSetup.IsLeftSide ? "left" : "right")} side.");
						}
						platform.SetColor(ruleColor, isPending, autoActivateColor);
					}
					else
					{
						var platform = availablePlatforms.GetRandomElement();
						
						// The first platform belongs to the highest (by count) color requirement in the level.
						if (platformsSet == 0 && (totalPlatforms == availablePlatforms.Length))
						{
							platform = availablePlatforms.First();
						}
						platform.SetColor(ruleColor, isPending, autoActivateColor);
					}
					platformsSet++;
				}
			}
		}

		private IEnumerator SwapPlatformColorsAsync()
		{
			// The flag pauses passenger spawning for the whole swap.
			_isSwappingColors = true;
			var neutral = new NeutralPlatformColor();
			var objective = StageSession.CurrentObjective;
			objective.ShufflePlatforms();
			var platforms = objective.Levels.SelectMany(l => l.Platforms);
			foreach (var platform in platforms)
			{
				// Every platform fades to neutral over one second, and the wait of 1.01 seconds
				// lets the fades end before recoloring.
				platform.SetToColorWithDelay(neutral, 1f);
			}
			yield return new WaitForSeconds(1.01f);
			// Recoloring happens with auto-activation on, unlike the pending build path.
			SetPlatformColors(objective, ActiveStage, false, neutral, true);
			_isSwappingColors = false;
			// A lift already docked is handled again so its level is checked against the new
			// colors.
			if (CurrentLift.IsDocked)
			{
				HandleLiftDocked(CurrentLift, CurrentLift.DockedLevel);
			}
		}

		public void RequestDownMove()
		{
			// The input is only stored here; the next Update applies it.
			_currentInput = MoveInput.Down;
		}

		public void RequestUpMove()
		{
			_currentInput = MoveInput.Up;
		}

		public void ResetMove()
		{
			_currentInput = MoveInput.None;
			// The next movement call receives an action time counted from zero.
			_actionTime = 0f;
		}

		public void StartNextObjective(Stage stage = null)
		{
			// The session is created on first use, so the same call starts a new game or continues
			// an existing one.
			if (_session == null)
			{
				CreateNewValdaroSession(stage);
			}
			Log("Start new objective", true);
			Log("Score is " + _userStats.HighestScore, true);
			var objectiveSession = StageSession.SetupNextObjective(ActiveStage.PreCreateNextObjective, UserStats);
			_waitingForArrivers = false;
			// An objective that was already built, for example one pre-built as pending, is not
			// built again.
			if (!objectiveSession.IsBuilt)
			{
				BuildObjective(StageSession, objectiveSession, false);
			}
			// The stage can pre-build the next objective as pending above the current one.
			if (StageSession.PendingObjective != null && ActiveStage.PreCreateNextObjective)
			{
				BuildObjective(StageSession, StageSession.PendingObjective, true);
			}
			ObjectiveLoaded.SafeInvoke(new ObjectiveLoadedData(Session));
			StartCoroutine(HandleGameAsync);
		}

		public void Pause(bool usePausePanel = true)
		{
			// Listeners are told before the session pauses.
			Paused.SafeInvoke(new PausedData(StageSession, usePausePanel));
			StageSession.Pause();
		}

		public void UnPause()
		{
			// Resuming waits for any visual transition, so UnPaused can fire before the session is
			// actually running again.
			Resume();
			UnPaused.SafeInvoke();
		}

		public void Resume()
		{
			StartCoroutine(ResumeAsync);
		}

		public void PauseCountdown(float time)
		{
			// Each call schedules its own clear, so the earliest one to end clears the flag:
			// pausing for 3 s and again 1 s later for 3 s resumes the countdown at 3 s.
			_isCountdownPaused = true;
			this.Delay(time, () => _isCountdownPaused = false);
		}

		public bool TryRevive(ReviveMethod method)
		{
			// A method not allowed for the objective's failure reason is refused before anything
			// is charged.
			if (!_session.CanReviveUsingMethod(method, StageSession.CurrentObjective.FailedData.Reason))
			{
				Debug.LogWarning("Trying to revive even though we can't, this should not happen.");
				return false;
			}
			switch (method)
			{
				// Coin revives are charged at the session's current revive cost; ad revives cost
				// nothing here.
				case ReviveMethod.UseCoins:
					if (!_coinManager.TryConsumeCost(_session.CurrentReviveCost))
					{
						return false;
					}
					break;
				case ReviveMethod.WatchedAd:
					break;
			}
			// Game revived here, reset the game.
			StartCoroutine(HandleReviveAsync, method);
			return true;
		}

		public void Restart()
		{
			// The objective is cleared right away; the restart runs from the end of the frame.
			ResetObjective();
			StartCoroutine(HandleRestartAsync);
		}

		public void ResetToFirstStage()
		{
			Log("ResetToFirstStage", true);
			// Passes isRestart, so under StartOfStage or StartOfObjective the next session resumes
			// from the remembered stage rather than the first.
			ResetGame(true, 0f, () =>
			{
				StartNextObjective();
			}, true);
		}

		public void ResumeToNextStage()
		{
			Log("ResumeToNextStage", true);
			// Continues on the existing session with its next stage session.
			StartNextObjective();
		}

		public void QuitCurrentGame()
		{
			ResetObjective();
			_gameCamera.SetCameraToLiftSelectorValues();
			Log("QuitCurrentGame", true);
			// A full reset that is not a restart, so the remembered checkpoint stage is cleared.
			ResetGame(true);
		}

		public void SendAllLogs(bool forceSend = true)
		{
			// Without a log publisher in the scene nothing is sent.
			var publisher = FoxBase.GetInterface<ILogPublisher>();
			if (publisher == null)
			{
				return;
			}
			foreach (var logger in FoxBase.GetAllInterfaces<ILogable>())
			{
				// With forceSend false only loggers configured for automatic sending contribute
				// containers.
				var containers = logger.FetchLogContainers(!forceSend);
				foreach (var container in containers)
				{
					publisher.PublishLogContainer(container);
				}
			}
		}

		public void UpdateSettings(IUserSettings newSettings)
		{
			// The new values are copied into the existing settings object, which is then saved
			// without the security flag.
			_settings.Read(newSettings);
			this.WriteData(SettingsFile, _settings, false);
			SettingsChanged.SafeInvoke(_settings);
		}

		/// <summary>
		/// This method will delete all user data and reset the game, primarily used for debugging and testing.
		/// </summary>
		public void ResetUserStats()
		{
			// Files are deleted before SetupUserData, so it loads defaults; coins, session and
			// PlayerPrefs are cleared too.
			Log("Reseting user stats", true);

			UserStatsFile.Delete();
			ProfileFile.Delete();
			SettingsFile.Delete();
			this.GetNotificationManager().Reset();
			SetupUserData();
			_coinManager.ClearBalance();
			_session = null;
			PlayerPrefs.DeleteAll();
		}

		public void SetCurrentLift(ILiftProfile newLift, bool saveProfile)
		{
			// Setting the same non-null lift does nothing, and a null lift is still passed on to
			// the profile.
			if (CurrentLiftProfile == newLift && newLift != null)
				return;

			_profile.UpdateLiftProfile(newLift);
			if (saveProfile)
			{
				SaveProfile();
			}
			// A running session receives the new lift at once.
			_session?.SetLiftProfile(newLift, _profile.CurrentLiftData);
		}

		public void SaveProfile()
		{
			this.WriteData(ProfileFile, _profile, UseReleaseSecurity);
		}

		public ILiftProfile GetActualLiftToClaim(IGift gift)
		{
			return _profile.CheckLiftInGift(gift);
		}

		public void SkipTutorial()
		{
			_userStats.HasCompletedTutorial = true;
			// Applies the first content stage's passenger unlocks and its gift as if the tutorial
			// had been finished.
			_userStats.UnlockPassengers(ContentManager.Stages.First().PassengersToUnlock.ToArray());
			_userStats.UnlockPassengerVariations(ContentManager.Stages.First().PassengerVariationsToUnlock.ToArray());
			_userStats.CheckpointStage = "Gold Mine";
			var tutorialGift = ContentManager.Gifts.GetItemById(ContentManager.Stages.First().GiftId);
			// The gift's lift becomes current only when the profile returns one.
			var newLift = _profile.CollectGift(tutorialGift);
			if (newLift != null)
			{
				SetCurrentLift(newLift, true);
			}
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
		}

		public void ResetHasNewFloorRecord()
		{
			// Each stats setter below changes one value and writes the stats file at once.
			_userStats.HasNewRecord = false;
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
		}

		public void SkipObjective()
		{
			HandleObjectiveSkipped();
		}

		public void DisableAds()
		{
			_userStats.AdsDisabled = true;
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
		}

		public void UpdatePlayButtonPressesStats()
		{
			_userStats.CurrentPlayButtonPresses++;
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
		}

		public void UpdateRestartStats()
		{
			_userStats.CurrentRestarts++;
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
		}

		public void ResetRestartStats()
		{
			_userStats.CurrentRestarts = 0;
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
		}

		public void ResetPlayButtonPressesStats()
		{
			_userStats.CurrentPlayButtonPresses = 0;
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
		}

		public void ConfirmCheckpointPopupSeen()
		{
			_userStats.HasSeenCheckpointPopup = true;
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
		}

		public FileInfo GetFilePath(string fileName)
		{
			// Release security keeps files directly under persistentDataPath, otherwise under a
			// Debug folder: "stats" becomes persistentDataPath/Debug/stats.ld in a debug build.
			var debug = UseReleaseSecurity ? string.Empty : "/Debug";
			return new FileInfo($"{Application.persistentDataPath}{debug}/{fileName}.ld");
		}

		public bool TryUpgradeLiftSpeed()
		{
			// Both go one level in a single stat and share the caps, costs and rollback of
			// TryUpgradeLift.
			return TryUpgradeLift(1, 0);
		}

		public bool TryUpgradeLiftCapacity()
		{
			return TryUpgradeLift(0, 1);
		}

#region Haptic Feedback

		const iOSHapticFeedback.iOSFeedbackType CurrentHapticFeedbackTypeType = iOSHapticFeedback.iOSFeedbackType.selectionChange;

		public void TriggerHapticFeedback()
		{
			TriggerHapticFeedback(CurrentHapticFeedbackTypeType);
		}

		public void TriggerHapticFeedback(iOSHapticFeedback.iOSFeedbackType feedbackType)
		{
			// Vibration happens only when the user setting allows it.
			if (Settings.UseVibro)
			{
				_hapticFeedback.Trigger(feedbackType);
			}
		}

#endregion Haptic Feedback

#region Lift Purchases

		public bool TryUnlockLift(ILiftProfile profile)
		{
			// Always reports success after adding the lift and saving the profile.
			_logger.LogDebug($"Aquiring lift: {profile.Name}");
			Profile.AquireLift(profile);
			SaveProfile();
			return true;
		}

		public void BuyLiftForMoney(ILiftProfile liftProfile, Action<ILiftProfile, bool> callback)
		{
			_logger.LogDebug($"Initiate lift purchase: {liftProfile.Name}");
			// Both outcomes fade from black and hide the loader; success unlocks the lift, failure
			// reports false to the caller.
			_storeService.BuyProduct(liftProfile.ReadableId, (productBought) =>
			{
				var unlocked = TryUnlockLift(liftProfile);
				this._screenManager.FadeFromBlack(0.3f);

				_logger.LogDebug($"Lift purchase succeeded: {unlocked}");
				callback.SafeInvoke(liftProfile, unlocked);
				this._screenManager.HideValdaroLoader(true, 0.3f);
			}, (product, reason) =>
			{
				this._screenManager.FadeFromBlack(0.3f);

				_logger.LogError($"Lift purchase failed: {reason}");
				callback.SafeInvoke(liftProfile, false);
				this._screenManager.HideValdaroLoader(true, 0.3f);
			});
		}

		public void UnlockAllLifts()
		{
			// Adds every lift to the profile, while LockAllLifts resets the list; both save the
			// profile.
			_profile.AddAllLifts();
			SaveProfile();
		}

		public void LockAllLifts()
		{
			_profile.ResetLifts();
			SaveProfile();
		}

#endregion Lift Purchases

		public void UnlockPassenger(PassengerSetup passenger)
		{
			// The passenger changes are written to the stats file immediately.
			_userStats.UnlockPassengers(new []{passenger});
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
		}

		public void LockPassenger(PassengerSetup passenger)
		{
			_userStats.LockPassengers(new[] {passenger});
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
		}

		public void EnableDebug()
		{
			_isDebugEnabled = true;
		}

		public void AddDebugCoins(int coins)
		{
			_coinManager.AddBalance(coins, BalanceChangeReason.DebugCoins);
		}

		public IEnumerable<ILogContainer> FetchLogContainers(bool autoConfiguredOnly)
		{
			// Each logger contributes when it sends on exceptions or when all containers are
			// requested; fetching clears the logger.
			if (_logger.AutoSendOnException || !autoConfiguredOnly)
			{
				yield return _logger.GetContainerAndClear();
			}
			if (_generalLogger.AutoSendOnException || !autoConfiguredOnly)
			{
				yield return _generalLogger.GetContainerAndClear();
			}
		}

		#endregion
	}
}
