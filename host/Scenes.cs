using System;
using System.Collections.Generic;
using System.Linq;
using Fox;
using Fox.Helpers;
using Fox.Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.GameServices;
using Valdaro.Services;
using Valdaro.UI;
using Valdaro.Visuals;
using static Valdaro.Host.Placeholders;

namespace Valdaro.Host
{
	/// <summary>
	/// The game's scenes, built in code as the Unity player would load them from the scene files.
	/// </summary>
	public static class Scenes
	{
		/// <summary>
		/// Adds the bot player to the Main scene, so the game plays itself.
		/// </summary>
		public static bool WithBot { get; set; }

		/// <summary>
		/// The designer's settings (a test's) on each root of a scene, made before its objects wake.
		/// </summary>
		public static Action<GameObject> Configure { get; set; }

		public static void RegisterAll()
		{
			Ui.RegisterDesigns();
			Prefabs.RegisterAll();
			SceneManager.Register("MFLogo", BuildLogo);
			SceneManager.Register("Main", BuildMain);
			SceneManager.Register("Cutscene_Crown", BuildCutscene);
		}

		/// <summary>
		/// Creates the roots inactive, lets the builder set them up, then activates them in order, as a loaded scene
		/// wakes its objects only once every reference is in place.
		/// </summary>
		private static void Build(Action<Func<string, GameObject>> build)
		{
			var roots = new List<GameObject>();
			build(name =>
			{
				var go = Create(name);
				go.SetActive(false);
				roots.Add(go);
				return go;
			});
			foreach (var root in roots)
			{
				Configure?.Invoke(root);
				root.SetActive(true);
			}
		}

		private static void BuildLogo()
		{
			Build(root =>
			{
				On<AnalyticsManager>(root("AnalyticsManager"));
				On<Preloader>(root("Preloader"));

				var camera = root("SplashCamera").AddComponent<Camera>();
				var canvas = root("MFLogoCanvas");
				canvas.AddComponent<Canvas>();
				var panel = canvas.AddComponent<MFLogoPanel>();
				Set(panel, "_mfCamera", camera);
				Fill(panel);
			});
		}

		private static void BuildCutscene()
		{
			Build(root =>
			{
				var go = root("Cutscene");
				var camera = Add<Camera>(go.transform, "CutsceneCamera");
				camera.enabled = true;
				var controller = go.AddComponent<CutsceneController>();
				Set(controller, "_cutsceneCamera", camera);
				Fill(controller);
			});
		}

		private static void BuildMain()
		{
			Build(root =>
			{
				BuildServices(root);
				var gameManager = BuildGameManager(root);
				BuildNotifications(root);
				BuildSound(root("SoundManager"));
				BuildStageVisuals(root("StageVisuals"));
				Ui.Build(root("UI"), root("Lifts"), root("PlacementDummy"), gameManager.GameCamera.Camera);
				if (WithBot)
				{
					On<BotPlayer>(root("BotPlayer"));
				}
			});
		}

		private static GameManager BuildGameManager(Func<string, GameObject> root)
		{
			// The game camera moves its own transform (the camera sits on it) and shifts its parent once to put the view's
			// bottom at zero; the shake moves that parent, and the intro camera has a rig of its own beside it.
			var rig = root("CameraRig");
			var gameCamera = Create("GameCamera", rig.transform).AddComponent<GameCamera>();
			gameCamera.transform.localPosition = new Vector3(0, 4.3f, -10);
			var camera = gameCamera.gameObject.AddComponent<Camera>();
			camera.tag = "MainCamera";
			camera.orthographic = true;
			camera.orthographicSize = 4.3f;
			var introRig = Create("IntroRig", rig.transform);
			var introCamera = Create("IntroCamera", introRig.transform).AddComponent<Camera>();
			introCamera.transform.localPosition = new Vector3(0, 4.3f, -10);
			var cameraShake = rig.AddComponent<CameraShake>();
			cameraShake.camTransform = rig.transform;
			cameraShake._shakeDuration = 0.3f;
			Set(gameCamera, "_camera", camera);
			Set(gameCamera, "_introCamera", introCamera);
			Set(gameCamera, "_cameraShake", cameraShake);
			Fill(gameCamera);
			Fill(cameraShake);

			var gameManager = root("GameManager").AddComponent<GameManager>();
			Set(gameManager, "_gameCamera", gameCamera);
			Set(gameManager, "_levelPrefab", Prefabs.Level);
			Set(gameManager, "_gameBounds", new Rect(-2.43f, 0.5f, 4.86f, 8f));
			Set(gameManager, "_showProgressNotifications", Queued("ShowProgress", 10, 25, 50, 100));
			Set(gameManager, "_logger", LogHelper.CreateDefaults("GameManager"));
			Set(gameManager, "_generalLogger", LogHelper.CreateDefaults("General"));
			Fill(gameManager);
			return gameManager;
		}

		private static void BuildServices(Func<string, GameObject> root)
		{
			var appServices = root("AppServices").AddComponent<AppServices>();
			// Fixed keys, as they would sit in the scene file, so saves stay readable from run to run.
			appServices.EncryptionKeys = Enumerable.Range(0, 32).Select(i => (byte)(i * 7 + 3)).ToArray();
			appServices.EncryptionVector = Enumerable.Range(0, 16).Select(i => (byte)(i * 11 + 5)).ToArray();
			Set(appServices, "_rateAppNotifications", Queued("RateApp", 3, 8, 20));
			Fill(appServices);
			On<CoinManager>(root("CoinManager"));
			var iap = root("IAPManager").AddComponent<IAPManager>();
			Set(iap, "_productLibrary", Resources.Load<ProductLibrary>("Content/ProductLibrary"));
			Fill(iap);
			On<AdsManager>(root("AdsManager"));
			On<ApplovinManager>(root("ApplovinManager"));

			var leaderboards = root("LeaderboardManager");
			var manager = leaderboards.AddComponent<LeaderboardManager>();
			foreach (var name in new[] { "_proxyFriendsLeaderboard", "_proxyGlobalLeaderboard" })
			{
				var board = Add<ProxyLeaderboard>(leaderboards.transform, name.TrimStart('_'));
				// The designer filled the boards with the component's context menu.
				Invoke(board, "SetupDefaults");
				Set(manager, name, board);
			}
			Fill(manager);
			On<ExternalLeaderboardHandler>(root("ExternalLeaderboardHandler"));

			var tutorial = root("TutorialManager").AddComponent<TutorialManager>();
			tutorial.enabled = false;
			Set(tutorial, "_infoSteps", TutorialSteps());
			Fill(tutorial);

			On<LogglyHandler>(root("LogglyHandler"));
			On<TestLoopHandler>(root("TestLoopHandler"));
			On<ObjectPoolHandler>(root("ObjectPoolHandler"));
			On<PushService>(root("PushService"));
			On<FacebookService>(root("FacebookService"));
			On<iOSHapticFeedback>(root("HapticFeedback"));
		}

		/// <summary>
		/// The notification manager schedules from its Awake with the game manager's profile, so it wakes after that;
		/// the local-notification handler, which it schedules through, wakes just before it.
		/// </summary>
		private static void BuildNotifications(Func<string, GameObject> root)
		{
			On<LocalNotificationsHandler>(root("LocalNotificationsHandler"));
			var notifications = root("NotificationManager").AddComponent<NotificationManager>();
			Set(notifications, "_prePermissionRequests", Notifications(1, 2, 3));
			Fill(notifications);
		}

		/// <summary>
		/// The tutorial's steps as the designer set them: the first passenger greets and its platform lights up; once it
		/// rides the lift the intro camera gives way and a popup explains the objective, after which the controls show.
		/// </summary>
		private static List<TutorialManager.TutorialInfoStep> TutorialSteps()
		{
			return new List<TutorialManager.TutorialInfoStep>
			{
				TutorialStep("1", PassengerState.Walking, TutorialEvent(TutorialEventType.PlayHelloSound, 0.5f), TutorialEvent(TutorialEventType.HighlightPlatform, 0)),
				TutorialStep("1", PassengerState.RidingLift, TutorialEvent(TutorialEventType.DisableIntroCam, 0), TutorialEvent(TutorialEventType.ShowTutorialPopup, 0.5f)),
				TutorialStep("2", PassengerState.RidingLift, TutorialEvent(TutorialEventType.ShowTutorialPopup, 0.5f))
			};
		}

		private static TutorialManager.TutorialInfoStep TutorialStep(string objectiveId, PassengerState state, params TutorialEventData[] events)
		{
			var step = new TutorialManager.TutorialInfoStep();
			Set(step, "_name", $"Objective {objectiveId}: {state}");
			Set(step, "_objectiveId", objectiveId);
			Set(step, "_passengerNumber", 1);
			Set(step, "_state", state);
			Set(step, "_triggers", new List<TriggerAnimationData>());
			Set(step, "_tutorialEventTypes", events.ToList());
			return step;
		}

		/// <summary>
		/// When the game asks something of the player: at these floors, app sessions or steps.
		/// </summary>
		private static QueuedNotificationCollection Queued(string name, params int[] triggers)
		{
			var collection = ScriptableObject.CreateInstance<QueuedNotificationCollection>();
			collection.name = name;
			Set(collection, "_notifications", Notifications(triggers));
			return collection;
		}

		private static List<QueuedNotification> Notifications(params int[] triggers)
		{
			return triggers.Select(trigger =>
			{
				var notification = new QueuedNotification();
				Set(notification, "_triggerValue", trigger);
				return notification;
			}).ToList();
		}

		private static TutorialEventData TutorialEvent(TutorialEventType type, float delay)
		{
			var data = new TutorialEventData();
			Set(data, "_type", type);
			Set(data, "_delay", delay);
			return data;
		}

		private static void BuildSound(GameObject go)
		{
			var sound = go.AddComponent<SoundManager>();
			Set(sound, "_musicSource", Add<AudioSource>(go.transform, "Music"));
			Set(sound, "_stingerSource", Add<AudioSource>(go.transform, "Stinger"));
			foreach (var pool in new[] { "_sourcePoolUI", "_sourcePoolSFX" })
			{
				var config = new SoundManager.SourcesPoolConfiguration();
				var poolRoot = Create(pool.TrimStart('_'), go.transform);
				Set(config, "_sourceRoot", poolRoot);
				Set(config, "_sources", Enumerable.Range(0, 4).Select(i => poolRoot.AddComponent<AudioSource>()).ToArray());
				Set(sound, pool, config);
			}
			Set(sound, "_mixer", Audio.Mixer);
			Set(sound, "_clips", Audio.Clips(Audio.ClipNames));
			Set(sound, "_musicClips", Audio.Clips(Audio.MusicNames, true));
			Set(sound, "_stingerClips", Audio.Clips(Audio.StingerNames));
			Fill(sound);
		}

		private static void BuildStageVisuals(GameObject go)
		{
			var handler = go.AddComponent<StageVisualsHandler>();
			var indicator = Create("TopFloorIndicator", go.transform);
			Add<TMPro.TextMeshPro>(indicator.transform, "FloorLabel");
			Add<TMPro.TextMeshPro>(indicator.transform, "RecordLabel");
			Add<LineRenderer>(indicator.transform, "Line");
			Set(handler, "_topFloorIndicator", indicator);
			Fill(handler);
		}
	}
}
