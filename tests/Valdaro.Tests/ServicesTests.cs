/*
 * Drives the game through the test host's Game, Input and Application types to check its services
 * end to end: save encryption, the test-lab scenario, store links, push permission and tags, local
 * notifications, the rating prompt, downloaded content libraries and throttled log publishing.
 * Each test builds a Game in a using block and steps frames until a condition holds or a time
 * budget runs out. It then asserts on the saved JSON files, the recorded analytics events and the
 * opened URLs. Process-wide switches such as the debug build flag, the platform, the test-lab
 * scenario and the web proxy are set before a game and restored in finally blocks, so later tests
 * see the defaults. LoopbackServer answers as the remote server or proxy and records every request
 * it receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Firebase.TestLab;
using Fox.Helpers;
using Fox.Services;
using GameAnalyticsSDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.GameServices;
using Valdaro.Host;
using Valdaro.Services;
using Valdaro.UI;
using VoxelBusters.NativePlugins;
using Xunit;
using Object = UnityEngine.Object;

namespace Valdaro.Tests
{
	public class ServicesTests
	{
		/// <summary>
		/// True once the game manager singleton exists and reports itself ready; used as the
		/// StepUntil condition after a start or restart, while Instance may still be null.
		/// </summary>
		private static bool Ready() => GameManager.Instance != null && GameManager.Instance.IsReady;

		/// <summary>
		/// Plays the chosen stage to its end with a debug build's tester shortcut (from the settings panel: three fingers
		/// complete each objective); the autopilot flies to the gift and presses on through the menus. With untilRecord the
		/// bot player first plays until it sets a floor record.
		/// </summary>
		private static void PlayToStageCompleted(Game game, bool untilRecord = false)
		{
			// The three-finger tester shortcut works only with the debug features on.
			GameManager.Instance.EnableDebug();
			var frame = 0;
			// The predicate runs once per stepped frame, so frame counts the frames handed to the
			// autopilot; the wait gives up after 120 game seconds.
			var completed = game.StepUntil(() =>
			{
				Autopilot.Step(frame++);
				// Touches are held only while a session runs and, with untilRecord, once a floor
				// record exists, so the menus between runs get no three-finger input.
				var running = GameManager.Instance.StageSession != null && GameManager.Instance.StageSession.State == SessionState.Running
					&& (!untilRecord || GameManager.Instance.RecordFloor > 0);
				Input.SetTouches(running ? new[] { new Touch(), new Touch(), new Touch() } : new Touch[0]);
				return game.ScreenManager.IsShowingScreen<StageCompletedPanel>();
			}, 120f);
			// Clears the touches so the held gesture does not leak into the caller's later steps.
			Input.SetTouches();
			Assert.True(completed, "no stage completed");
		}

		[Fact]
		public void SavesArePlainInADebugBuildAndEncryptedInARelease()
		{
			using (var game = new Game())
			{
				// A debug build saves under the Debug subfolder as plain JSON, so the first
				// launch's profile parses directly and shows one session.
				var debugProfile = Path.Combine(game.DataPath, "Debug", "profile.ld");
				Assert.True(game.StepUntil(() => File.Exists(debugProfile), 20f), "no profile saved");
				var plain = JObject.Parse(File.ReadAllText(debugProfile));
				Assert.Equal(1, (int)plain["AppSessionCount"]);
			}

			// The debug flag is process-wide; the finally block turns it back on because the other
			// tests expect debug saves in the Debug folder.
			Debug.SetDebugBuild(false);
			try
			{
				using (var game = new Game())
				{
					// Release saves sit directly in the data folder.
					var releaseProfile = Path.Combine(game.DataPath, "profile.ld");
					Assert.True(game.StepUntil(() => File.Exists(releaseProfile), 20f), "no profile saved");
					var saved = File.ReadAllText(releaseProfile);
					// The release file must not parse as JSON; it decrypts only with the keys and
					// vector taken from the live AppServices instance.
					Assert.ThrowsAny<JsonException>(() => JObject.Parse(saved));
					var app = Object.FindObjectOfType<AppServices>();
					var profile = JObject.Parse(new Encrypter(app.EncryptionKeys, app.EncryptionVector).DecryptString(saved));
					Assert.Equal(1, (int)profile["AppSessionCount"]);

					// Reopened, the game reads its encrypted profile back and counts a second session.
					game.Restart();
					Assert.True(game.StepUntil(Ready, 20f), "no game manager after the restart");
					Assert.Equal(2, GameManager.Instance.SessionCount);
					// The release run never created the Debug folder in this data path.
					Assert.False(Directory.Exists(Path.Combine(game.DataPath, "Debug")));
				}
			}
			finally
			{
				Debug.SetDebugBuild(true);
			}
		}

		[Fact]
		public void TestLabGameplayScenarioReportsItsResult()
		{
			// Scenario 1 makes the game run its gameplay test by itself and quit; setting 0 in
			// finally keeps later games from running it.
			TestLabManager.SetScenario(1);
			try
			{
				using (var game = new Game())
				{
					// Application.HasQuit marks the end of the scenario, so the completion flag
					// and results are checked only after it.
					Assert.True(game.StepUntil(() => Application.HasQuit, 20f), "the app did not close");
					Assert.True(TestLabManager.IsComplete);
					Assert.Equal(new[] { "Successfully ran the game play test" }, TestLabManager.Results);
				}
			}
			finally
			{
				TestLabManager.SetScenario(0);
			}
		}

		[Fact]
		public void AppStoreOpensThePlatformsStorePage()
		{
			using (var game = new Game())
			{
				Assert.True(game.StepUntil(Ready, 20f), "no game manager");
				var app = Object.FindObjectOfType<AppServices>();
				try
				{
					// Each supported platform is set in turn and opens one link;
					// Application.OpenedUrls keeps them in this order for the check below.
					foreach (var platform in new[] { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer, RuntimePlatform.WindowsEditor })
					{
						Application.platform = platform;
						app.OpenAppStore();
					}
					// An unsupported platform makes OpenAppStore throw instead of opening
					// anything.
					Application.platform = RuntimePlatform.LinuxPlayer;
					Assert.Throws<ArgumentOutOfRangeException>(() => app.OpenAppStore());
				}
				finally
				{
					// Android is restored as the platform the other tests run on.
					Application.platform = RuntimePlatform.Android;
				}
				var id = Application.identifier;
				// Expected order follows the loop: the Android market scheme, the iPhone app store
				// scheme, then the web page used in the editor, each ending with the application
				// identifier.
				Assert.Equal(new[] { "market://details?id=" + id, "itms-apps://itunes.apple.com/app/" + id, "https://play.google.com/store/apps/details?id=" + id }, Application.OpenedUrls);
			}
		}

		[Fact]
		public void PushPermissionIsAskedOnTheSelectionScreenAndTagsFollowTheProgress()
		{
			// The analytics sinks are static and shared across tests, so they are cleared before
			// events are counted.
			Analytics.SentEvents.Clear();
			GameAnalytics.SentEvents.Clear();
			using (var game = new Game(true))
			{
				var selection = game.ToSelection();
				var push = Object.FindObjectOfType<PushService>();
				GenericPopup popup = null;
				// The popup variable is assigned inside the predicate so the found popup is usable
				// once the wait succeeds.
				Assert.True(game.StepUntil(() => (popup = Object.FindObjectOfType<GenericPopup>()) != null && popup.gameObject.activeInHierarchy, 10f), "no permission popup");
				Assert.Equal("Stay in the loop", Placeholders.Get<TextMeshProUGUI>(popup, "_headlineLabel").text);
				game.Click(popup.SubmitButton);
				game.StepSeconds(1f);
				Assert.True(push.HasAcceptedNotifications);
				// Only keys starting with PrePermission are compared, in order: displayed, then
				// accepted, and nothing else.
				Assert.Equal(new[] { NotificationManager.AnalyticsEvents.PrePermissionDialogDisplayed, NotificationManager.AnalyticsEvents.PrePermissionDialogAccepted },
					Analytics.SentEvents.Select(e => e.Key).Where(k => k.StartsWith("PrePermission")));
				Assert.True(push.Tags.ContainsKey(NotificationManager.PushTags.TutorialDone), "no tutorial tag");

				// At the next launch the device still has the permission: no question, and the tags follow on.
				Application.SetFocus(false);
				game.Restart();
				selection = game.ToSelection();
				push = Object.FindObjectOfType<PushService>();
				Assert.False(game.StepUntil(() => Object.FindObjectOfType<GenericPopup>() != null, 10f), "the permission is asked again");
				Assert.True(push.HasAcceptedNotifications);
				// The second session's notification was scheduled at launch, with the profile already loaded.
				Assert.True(game.Errors.Count == 0, string.Join("\n", game.Errors));
				// Exactly one notification is pending, the return reminder for a later session.
				Assert.Equal("The passengers miss you. Come back!", NPBinding.NotificationService.ScheduledNotifications.Single().AlertBody);

				// The daily gift: the share of sessions with a claimed bonus, and its analytics.
				game.Click(Placeholders.Get<Button>(selection, "_coinGiftButton"));
				game.StepSeconds(1.6f);
				game.Click(Placeholders.Get<Button>(selection, "_claimGiftButton"));
				game.StepSeconds(2.5f);
				// One claimed bonus over two sessions makes the claim-percentage tag 50.
				Assert.Equal(50, push.Tags[NotificationManager.PushTags.DailyBonusClaimPercentage]);
				var bonus = ContentManager.GameConstants.DailyBonusCoins;
				Assert.Contains(Analytics.SentEvents, e => e.Key == "CoinGift" && (int)e.Value["CoinsAmount"] == bonus && (string)e.Value["Stage"] == "DailyGift");
				Assert.Contains("resource:Source:Coin:Reward:DailyGift=" + bonus, GameAnalytics.SentEvents);

				// The notification store is plain JSON in the Debug folder; of its three
				// permission requests only the first, the accepted one, is consumed.
				var store = JObject.Parse(File.ReadAllText(Path.Combine(game.DataPath, "Debug", "uns.ld")));
				Assert.Equal(new[] { true, false, false }, store["PrePermissionRequests"].Select(r => (bool)r["_hasBeenConsumed"]));
				// In the saved file the tag is a string, while the in-memory tag checked above is
				// an integer.
				Assert.Equal("50", (string)store["Tags"][NotificationManager.PushTags.DailyBonusClaimPercentage]);
				Assert.Equal(1, (int)store["BonusesCollected"]);

				// A stage played to its gift: the gift's tag and the floor record.
				PlayToStageCompleted(game, true);
				// Gold Mine is the stage played here; its tag is the gift id with Claimed
				// appended.
				var gift = ContentManager.Stages.GetItemById("Gold Mine").GiftId;
				Assert.True(push.Tags.ContainsKey(gift + "Claimed"), "no gift tag");
				Assert.Equal(GameManager.Instance.RecordFloor, push.Tags[NotificationManager.PushTags.HighestFloor]);
			}
		}

		[Fact]
		public void ADeclinedPermissionIsAskedAgainWithTheNextQuestionOnTheNextLaunch()
		{
			Analytics.SentEvents.Clear();
			using (var game = new Game())
			{
				game.ToSelection();
				var uns = Path.Combine(game.DataPath, "Debug", "uns.ld");
				// Each launch declines with the back button; launch n leaves the first n of three
				// requests consumed, e.g. launch 2 gives true, true, false.
				for (var launch = 1; launch <= 2; launch++)
				{
					GenericPopup popup = null;
					Assert.True(game.StepUntil(() => (popup = Object.FindObjectOfType<GenericPopup>()) != null && popup.gameObject.activeInHierarchy, 10f), "no permission popup");
					game.Click(popup.BackButton);
					game.StepSeconds(1f);
					Assert.False(Object.FindObjectOfType<PushService>().HasAcceptedNotifications);
					var answered = JObject.Parse(File.ReadAllText(uns))["PrePermissionRequests"].Select(r => (bool)r["_hasBeenConsumed"]);
					Assert.Equal(Enumerable.Range(1, 3).Select(i => i <= launch), answered);

					Application.SetFocus(false);
					game.Restart();
					// The wait is for the selection panel itself, the screen where the next
					// question is asked.
					Assert.True(game.StepUntil(() => game.ScreenManager != null && game.ScreenManager.IsShowingScreen<SelectionPanel>(), 20f), "no selection panel");
				}
				// Across both declined launches the only PrePermission event recorded is a single
				// displayed event; no accepted event is sent.
				Assert.Equal(new[] { NotificationManager.AnalyticsEvents.PrePermissionDialogDisplayed }, Analytics.SentEvents.Select(e => e.Key).Where(k => k.StartsWith("PrePermission")));
			}
		}

		[Fact]
		public void LocalNotificationsOfTheSessionAreScheduledReplacedOnFocusAndTheirOpeningsCounted()
		{
			using (var game = new Game())
			{
				Assert.True(game.StepUntil(Ready, 20f), "no game manager");
				var device = NPBinding.NotificationService;
				// Without the permission, a focus return schedules nothing.
				Application.SetFocus(false);
				Application.SetFocus(true);
				Assert.Empty(device.ScheduledNotifications);

				// Allowed, each return to the app schedules the first session's notification afresh.
				Object.FindObjectOfType<PushService>().ConfirmPrePermission(true);
				// Two focus cycles still leave one notification, so each schedule replaces the
				// last rather than adding another.
				for (var focus = 0; focus < 2; focus++)
				{
					Application.SetFocus(false);
					Application.SetFocus(true);
				}
				var daily = device.ScheduledNotifications.Single();
				Assert.Equal("Your daily gift is ready!", daily.AlertBody);
				Assert.Equal("Your tower is waiting", daily.AndroidProperties.ContentTitle);
				Assert.Equal(eNotificationRepeatInterval.Day, daily.RepeatInterval);
				// About a day ahead: between 23.9 and 24 hours from now, allowing for the time the
				// steps take.
				Assert.InRange((daily.FireDate - DateTime.Now).TotalHours, 23.9, 24);

				// Come while the app runs, it isn't opened; tapped, it starts the app and counts.
				device.FireNotification(daily.GetNotificationID(), true);
				Assert.Equal(0, (int)JObject.Parse(File.ReadAllText(Path.Combine(game.DataPath, "Debug", "uns.ld")))["Stats"]["DailyGiftReady"]["TimesOpened"]);
				// Fired again without the flag, as a tap from outside; the store then lists this
				// one notification, two sends (one per focus return) and one opening.
				device.FireNotification(daily.GetNotificationID());
				var store = JObject.Parse(File.ReadAllText(Path.Combine(game.DataPath, "Debug", "uns.ld")));
				Assert.Equal(new[] { daily.GetNotificationID() }, store["Notifications"].Select(n => (string)n["Id"]));
				Assert.Equal(2, (int)store["Stats"]["DailyGiftReady"]["TimesSent"]);
				Assert.Equal(1, (int)store["Stats"]["DailyGiftReady"]["TimesOpened"]);
			}
		}

		[Fact]
		public void ThirdSessionAsksForARatingAfterAStage()
		{
			Analytics.SentEvents.Clear();
			GameAnalytics.SentEvents.Clear();
			using (var game = new Game())
			{
				// The designer asks at the third app session: two earlier launches, each left by the player.
				for (var launch = 0; launch < 2; launch++)
				{
					Assert.True(game.StepUntil(Ready, 20f), "no game manager");
					Application.SetFocus(false);
					game.Restart();
				}
				game.ToSelection();
				PlayToStageCompleted(game);
				Assert.Equal(3, GameManager.Instance.SessionCount);
				var app = Object.FindObjectOfType<AppServices>();
				// CanAskForRating holds before the question and turns false once the player
				// answers Rate.
				Assert.True(app.CanAskForRating);

				GenericPopup popup = null;
				// The game's own question popup comes first; submitting it opens the native rating
				// dialog, whose first shown line is checked.
				Assert.True(game.StepUntil(() => (popup = Object.FindObjectOfType<GenericPopup>()) != null && popup.gameObject.activeInHierarchy, 5f), "no rating question");
				game.Click(popup.SubmitButton);
				game.StepSeconds(1f);
				var dialog = NPBinding.Utility.RateMyApp;
				Assert.Equal("Enjoying the game? Please rate it!", dialog.ShownDialog[0]);
				dialog.AnswerDialog(RateMyApp.Choice.Rate);

				Assert.False(app.CanAskForRating);
				Assert.Contains(Analytics.SentEvents, e => e.Key == "Social_AppRate" && (bool)e.Value["Accepted"]);
				Assert.Contains("design:Social:AppRate:Yes", GameAnalytics.SentEvents);
				// Rating opens the same market link that OpenAppStore opens on Android.
				Assert.Contains("market://details?id=" + Application.identifier, Application.OpenedUrls);

				// The answer is kept: the next launch of this session count does not ask again.
				game.Restart();
				Assert.True(game.StepUntil(Ready, 20f), "no game manager after the restart");
				Assert.False(Object.FindObjectOfType<AppServices>().CanAskForRating);
			}
		}

		/// <summary>
		/// The game manager as the designer may set it: the lift and stage libraries are downloaded from the server.
		/// </summary>
		private static void LoadLibrariesFrom(Game game, LoopbackServer server)
		{
			// Setup hands the GameManager to the callback, which turns on the external load and
			// points both libraries at the server's valdaro paths.
			game.Setup<GameManager>(gm =>
			{
				Placeholders.Set(gm, "_loadExternalLibraries", true);
				Placeholders.Set(ContentManager.Lifts, "_externalLibUrl", server.Url + "valdaro/lifts.json");
				Placeholders.Set(ContentManager.Stages, "_externalLibUrl", server.Url + "valdaro/stages.json");
			});
		}

		[Fact]
		public void ExternalLibrariesDownloadAndApplyOnlyANewerVersion()
		{
			// The lifts file served is read from the test resources; it is parsed again below to
			// build the expectations.
			var externalLifts = Path.Combine(Resources.Root, "External", "lifts.json");
			// A stage file of the version the game already has: it must be ignored.
			var sameVersionStages = Encoding.UTF8.GetBytes("{\"Version\": " + ContentManager.Stages.Version + ", \"Items\": [{\"Id\": \"Gold Mine\", \"ThrustAllowance\": 77}]}");
			var thrust = ContentManager.Stages.GetItemById("Gold Mine").ThrustAllowance;
			// The game loads them afresh, pointing at its prefabs.
			Object.DestroyImmediate(ContentManager.Stages);
			// Any other path gets null, which the server answers with 404.
			using (var server = new LoopbackServer(path => path == "/valdaro/lifts.json" ? File.ReadAllBytes(externalLifts) : path == "/valdaro/stages.json" ? sameVersionStages : null))
			using (var game = new Game())
			{
				try
				{
					Player.Returning(game);
					var log = new List<string>();
					// Log messages are collected until one mentions StageLibrary, the sign the
					// stage download was handled.
					Application.LogCallback keep = (condition, stackTrace, type) => log.Add(condition);
					Application.logMessageReceived += keep;
					LoadLibrariesFrom(game, server);
					// SpinWait retries one-second StepUntil runs for up to ten real seconds, since
					// the server answers on its own thread in real time, not game time.
					Assert.True(SpinWait.SpinUntil(() => game.StepUntil(() => Ready() && log.Any(l => l.Contains("StageLibrary")), 1f), 10000), "not downloaded");
					Application.logMessageReceived -= keep;

					var lifts = JObject.Parse(File.ReadAllText(externalLifts));
					Assert.Equal((int)lifts["Version"], ContentManager.Lifts.Version);
					Assert.Equal(lifts["Items"].Select(i => (string)i["Id"] + ":" + (int)i["Capacity"]), ContentManager.Lifts.Select(l => l.Id + ":" + l.Capacity));
					// Three stages and an unchanged allowance show the same-version file was
					// ignored, while the lifts took the downloaded version and ids with capacities
					// in order.
					Assert.Equal(3, ContentManager.Stages.Count());
					Assert.Equal(thrust, ContentManager.Stages.GetItemById("Gold Mine").ThrustAllowance);
					// Paths are sorted because the two requests may arrive in either order.
					Assert.Equal(new[] { "/valdaro/lifts.json", "/valdaro/stages.json" }, server.Requests.Select(r => r.Path).OrderBy(p => p));

					// The lifts the player already held (the first is theirs) are the downloaded ones, in the menu and the run.
					var capacity = Player.PlayFromMenu(game).StageSession.Lift.Capacity;
					Assert.Empty(game.Errors);
					Assert.Equal((int)lifts["Items"][0]["Capacity"], capacity);
				}
				finally
				{
					// Both libraries are destroyed so the next game loads its own copies afresh.
					Object.DestroyImmediate(ContentManager.Lifts);
					Object.DestroyImmediate(ContentManager.Stages);
				}
			}

			// Answered with nothing, the game keeps its own libraries and plays.
			var localCapacity = ContentManager.Lifts.First().Capacity;
			Object.DestroyImmediate(ContentManager.Lifts);
			// Every path gets 404.
			using (var server = new LoopbackServer(path => null))
			using (var game = new Game())
			{
				try
				{
					Player.Returning(game);
					LoadLibrariesFrom(game, server);
					// One deserialization error per library, two in all, is the sign that both
					// fell back.
					Assert.True(SpinWait.SpinUntil(() => game.StepUntil(() => Ready() && game.Errors.Count == 2, 1f), 10000), "no fallback");
					Assert.All(game.Errors, e => Assert.StartsWith("Failed to deserialize the loaded library", e));
					Assert.Equal(localCapacity, Player.PlayFromMenu(game).StageSession.Lift.Capacity);
				}
				finally
				{
					Object.DestroyImmediate(ContentManager.Lifts);
					Object.DestroyImmediate(ContentManager.Stages);
				}
			}
		}

		[Fact]
		public void ExceptionsPublishTheLogsAtMostOnceAMinute()
		{
			// The proxy is process-wide, so it is saved here and restored in finally.
			var proxy = WWW.Proxy;
			using (var server = new LoopbackServer(path => new byte[0]))
			using (var game = new Game())
			{
				// With the proxy set, each request reaches the loopback server, whose recorded
				// path holds the full target address.
				WWW.Proxy = server.Url;
				try
				{
					Assert.True(game.StepUntil(Ready, 20f), "no game manager");
					// Frames run while the post travels (in real time), about three game seconds at most.
					Func<string, int, bool> published = (text, waits) =>
					{
						for (var i = 0; i < waits; i++)
						{
							if (i < 100)
							{
								PlayerLoop.Step();
							}
							if (server.Requests.Any(r => r.Body.Contains(text)))
							{
								return true;
							}
							Thread.Sleep(20);
						}
						return false;
					};

					Debug.LogException(new InvalidOperationException("first fault"));
					Assert.True(published("first fault", 500), "the first exception was not published");
					// Every request so far went through the proxy to the log input address.
					Assert.All(server.Requests, r => Assert.StartsWith("http://logs-01.loggly.com/inputs/", r.Path));

					// With the frames stepped inside published, the time since the first post
					// passes a minute only after the 6 seconds below.
					game.StepSeconds(50f);
					Debug.LogException(new InvalidOperationException("second fault"));
					Assert.False(published("second fault", 100), "published twice within a minute");

					game.StepSeconds(6f);
					Debug.LogException(new InvalidOperationException("third fault"));
					Assert.True(published("third fault", 500), "not published again after a minute");
				}
				finally
				{
					WWW.Proxy = proxy;
				}
			}
		}

		/// <summary>
		/// A web server on the loopback address: answers each GET with the bytes for its path (404 for null) and keeps
		/// every request; as a proxy it sees the full address in the request line.
		/// </summary>
		private sealed class LoopbackServer : IDisposable
		{
			/// <summary>
			/// Port 0 lets the system pick a free port; Url reads it back from the bound endpoint.
			/// </summary>
			private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
			private readonly Func<string, byte[]> _content;
			/// <summary>
			/// Shared between the serving task and the test thread, so every access takes the lock
			/// on the list.
			/// </summary>
			private readonly List<(string Path, string Body)> _requests = new List<(string Path, string Body)>();

			public LoopbackServer(Func<string, byte[]> content)
			{
				_content = content;
				_listener.Start();
				// Serving runs on a pool thread; the listener is already started, so Url and
				// connections work as soon as the constructor returns.
				Task.Run(Serve);
			}

			public string Url => $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/";

			public List<(string Path, string Body)> Requests
			{
				get
				{
					lock (_requests)
					{
						// A copy is returned so callers can enumerate it while the server keeps
						// adding.
						return _requests.ToList();
					}
				}
			}

			/// <summary>
			/// Handles one connection at a time: reads the head byte by byte up to the blank line,
			/// reads Content-Length bytes of body, records the request, then answers and closes.
			/// </summary>
			private async Task Serve()
			{
				while (true)
				{
					TcpClient client;
					try
					{
						client = await _listener.AcceptTcpClientAsync();
					}
					catch (Exception)
					{
						// Stopping the listener in Dispose makes the pending accept throw, which
						// ends the loop.
						return;
					}
					using (client)
					using (var stream = client.GetStream())
					{
						var head = new StringBuilder();
						while (!head.ToString().EndsWith("\r\n\r\n"))
						{
							head.Append((char)stream.ReadByte());
						}
						var lines = head.ToString().Split("\r\n");
						// Without a Content-Length header the length is 0 and no body is read; 15
						// is the length of the header name with its colon.
						var length = lines.Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Select(l => int.Parse(l.Substring(15))).FirstOrDefault();
						var body = new byte[length];
						for (var read = 0; read < length;)
						{
							read += stream.Read(body, read, length - read);
						}
						// The request line's second token is the target: a plain path from a
						// direct client, the full address when the server is used as a proxy.
						var path = lines[0].Split(' ')[1];
						lock (_requests)
						{
							// Bodies are URL-decoded so tests can search form posts for plain
							// text.
							_requests.Add((path, WebUtility.UrlDecode(Encoding.UTF8.GetString(body))));
						}
						var answer = _content(path);
						// A null from the content function becomes 404 with an empty body.
						var status = answer == null ? "404 Not Found" : "200 OK";
						answer = answer ?? new byte[0];
						// An exact length with Connection: close tells the client where the answer
						// ends and that the socket closes after it.
						var header = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {answer.Length}\r\nConnection: close\r\n\r\n");
						stream.Write(header, 0, header.Length);
						stream.Write(answer, 0, answer.Length);
					}
				}
			}

			public void Dispose()
			{
				_listener.Stop();
			}
		}
	}
}
