/*
 * Checks the settings panel through its UI. Each test starts a Game, reaches the selection screen,
 * opens settings with its button, then flips toggles or presses buttons found through the
 * Placeholders Get helper by their field names. Effects are read from the game manager's settings
 * and stats, the audio mixer, haptic trigger counts, opened URLs and the coin and lift state,
 * often across a Restart to show what was saved. The platform, the test store and the web proxy
 * are process-wide and are reset in finally blocks. Receive records the single request that
 * reaches a raw listener set up as the log proxy.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using I2.Loc;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.UI;
using Xunit;
using static Valdaro.Host.Placeholders;

namespace Valdaro.Tests
{
	public class SettingsTests
	{
		/// <summary>
		/// A property, so each use reads the singleton again and follows the current instance after
		/// a Restart.
		/// </summary>
		private static GameManager Manager => GameManager.Instance;

		/// <summary>
		/// Clicks the selection panel's settings button and fails unless the settings screen shows
		/// at once, with no frames stepped.
		/// </summary>
		private static SettingsPanel OpenSettings(Game game, SelectionPanel selection)
		{
			game.Click(Get<Button>(selection, "_settingsButton"));
			Assert.True(game.ScreenManager.IsShowingScreen<SettingsPanel>(), "no settings");
			return UnityEngine.Object.FindObjectOfType<SettingsPanel>();
		}

		/// <summary>
		/// The music toggle sits in the nested settings section, not on the panel itself.
		/// </summary>
		private static Toggle MusicToggle(SettingsPanel settings) => Get<Toggle>(Get<SettingsSection>(settings, "_settingsSection"), "_musicToggle");

		private static float Volume(string parameter)
		{
			// Reads an exposed mixer parameter in decibels: 0 is full level and -80 muted, as the
			// tests below check.
			Valdaro.Host.Audio.Mixer.GetFloat(parameter, out var value);
			return value;
		}

		[Fact]
		public void MusicToggleIsSavedReadBackAtTheNextStartAndMutesTheMixer()
		{
			using (var game = new Game())
			{
				var settings = OpenSettings(game, game.ToSelection());
				var music = MusicToggle(settings);
				Assert.True(music.isOn);
				Assert.Equal(0f, Volume("MusicVolume"));

				music.isOn = false;
				// The change is applied over the stepped frames and mutes only the music
				// parameter; SFX stays at 0.
				game.StepSeconds(1.5f);
				Assert.False(Manager.Settings.UseMusic);
				Assert.Equal(-80f, Volume("MusicVolume"));
				Assert.Equal(0f, Volume("SfxVolume"));

				// A new process starts with the mixer asset's own levels.
				Valdaro.Host.Audio.Mixer.SetFloat("MusicVolume", 0f);
				game.Restart();
				settings = OpenSettings(game, game.ToSelection());
				Assert.False(MusicToggle(settings).isOn);
				Assert.Equal(-80f, Volume("MusicVolume"));
				Valdaro.Host.Audio.Mixer.SetFloat("MusicVolume", 0f);
			}
		}

		[Fact]
		public void HandednessAndVibrationTogglesTakeEffect()
		{
			// Vibration is offered where the device has haptics.
			Application.platform = RuntimePlatform.IPhonePlayer;
			try
			{
				using (var game = new Game())
				{
					var selection = game.ToSelection();
					var triggered = iOSHapticFeedback.Triggered.Count;
					// A 200-unit swipe of the lift selector counts haptic triggers while vibration
					// is on.
					game.SwipeLifts(200f);
					Assert.True(iOSHapticFeedback.Triggered.Count > triggered, "no haptics while swiping");

					var settings = OpenSettings(game, selection);
					var section = Get<SettingsSection>(settings, "_settingsSection");
					var vibration = Get<Toggle>(section, "_vibroToggle");
					Assert.True(vibration.gameObject.activeInHierarchy && vibration.isOn);
					vibration.isOn = false;
					Get<Toggle>(section, "_leftHandToggle").isOn = true;
					// Cancel closes the panel; the toggle changes are checked after it, so they
					// take effect without a confirm step.
					game.Click(Get<Button>(settings, "_cancelButton"));
					game.StepSeconds(2f);
					triggered = iOSHapticFeedback.Triggered.Count;
					game.SwipeLifts(-200f);
					// With vibration off, a swipe back adds no trigger.
					Assert.Equal(triggered, iOSHapticFeedback.Triggered.Count);

					game.Click(Get<Button>(selection, "_startGameButton"));
					var hud = UnityEngine.Object.FindObjectOfType<HUDPanel>();
					// Left-handed play moves the HUD steering buttons to the lower left.
					Assert.Equal(TextAnchor.LowerLeft, Get<RectTransform>(hud, "_steeringButtonsRect").GetComponent<HorizontalLayoutGroup>().childAlignment);
				}
			}
			finally
			{
				Application.platform = RuntimePlatform.Android;
			}
		}

		[Fact]
		public void CreditsOpenThePrivacyPageThePopupsCloseWithBackAndTheVersionIsShown()
		{
			using (var game = new Game())
			{
				var selection = game.ToSelection();
				var settings = OpenSettings(game, selection);
				// The version label shows the manager's VersionInfo unchanged.
				Assert.Equal(Manager.VersionInfo, Get<TMPro.TextMeshProUGUI>(settings, "_versionInfoLabel").text);
				game.Click(Get<Button>(settings, "_creditsButton"));
				game.Click(Get<Button>(UnityEngine.Object.FindObjectOfType<CreditsPopup>(), "_privacyPolicyButton"));
				// The privacy address is the localized credits term.
				Assert.Contains(ScriptLocalization.Popups.CreditsPrivacyURL, Application.OpenedUrls);

				// Each popup closes with its back button, leaving the settings panel to take taps again.
				foreach (var button in new[] { "_creditsButton", "_languageSelectionButton" })
				{
					game.Click(Get<Button>(settings, button));
					Assert.True(game.ScreenManager.IsShowingAnyPopup(), "no popup for " + button);
					game.Click(UnityEngine.Object.FindObjectOfType<Fox.UI.PopupBase>().BackButton);
					game.StepSeconds(1f);
					Assert.False(game.ScreenManager.IsShowingAnyPopup(), "the popup of " + button + " stays open");
				}
				// After both popups close, the settings canvas must accept taps again, and Cancel
				// must return to selection within 2 seconds.
				Assert.True(settings.PanelCanvas.interactable);
				game.Click(Get<Button>(settings, "_cancelButton"));
				Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<SelectionPanel>(), 2f), "the settings panel takes no taps");
			}
		}

		[Fact]
		public void DebugSectionUnlocksLocksAndIgnoresStages()
		{
			using (var game = new Game())
			{
				var selection = game.ToSelection();
				var settings = OpenSettings(game, selection);
				// Adding coins only has to raise the balance; the amount is not checked.
				var balance = CoinManager.Instance.CurrentBalance;
				game.Click(Get<Button>(settings, "_addCoinsButton"));
				Assert.True(CoinManager.Instance.CurrentBalance > balance);

				// Unlocking marks every lift owned and shows the lock panel; locking leaves the
				// single starting lift and shows the unlock panel.
				game.Click(Get<Button>(settings, "_unlockLiftsButton"));
				Assert.All(Manager.AvailableLifts, l => Assert.True(l.IsOwned));
				Assert.True(Get<GameObject>(settings, "_lockPanel").activeSelf);
				game.Click(Get<Button>(settings, "_lockLiftsButton"));
				Assert.Single(Manager.OwnedLifts);
				Assert.True(Get<GameObject>(settings, "_unlockPanel").activeSelf);

				// An ignored stage is left out of the next run.
				var first = ContentManager.Stages.Stages.First(s => !s.IsTutorial);
				var toggle = Get<GameObject>(settings, "_settingsLevelsPanel").GetComponentsInChildren<Toggle>(true)
					.First(t => t.transform.parent.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text == first.Id);
				toggle.isOn = true;
				Assert.Contains(first.Id, Manager.Settings.IgnoredStages);
				game.Click(Get<Button>(settings, "_cancelButton"));
				game.StepSeconds(2f);
				game.Click(Get<Button>(selection, "_startGameButton"));
				Assert.True(game.ScreenManager.IsShowingScreen<HUDPanel>());
				// With that stage ignored, the started session plays another stage.
				Assert.NotEqual(first, Manager.StageSession.Stage);
			}
		}

		[Fact]
		public void LanguageSwitchChangesTheLiftName()
		{
			using (var game = new Game())
			{
				var selection = game.ToSelection();
				var nameLabel = Get<LiftSelectorConfiguration>(selection, "_selectorConfig").NameLabel;
				var before = nameLabel.text;
				// The lift's shown name is the translation of this term for its id.
				var term = "Lifts/Lift" + Manager.CurrentLiftProfile.Id + "Name";
				Assert.Equal(LocalizationManager.GetTranslation(term), before);
				// Any language other than the current one; First throws if the game has only one.
				var other = LocalizationManager.GetAllLanguages().First(l => l != LocalizationManager.CurrentLanguage);

				var settings = OpenSettings(game, selection);
				game.Click(Get<Button>(settings, "_languageSelectionButton"));
				Assert.True(game.ScreenManager.IsShowingAnyPopup(), "no language popup");
				var language = UnityEngine.Object.FindObjectsOfType<UILanguage>().First(l => l.name == other);
				language.Toggle.isOn = true;
				// One frame lets the toggle's change switch the language.
				PlayerLoop.Step();
				Assert.Equal(other, LocalizationManager.CurrentLanguage);

				game.Click(UnityEngine.Object.FindObjectOfType<LanguageSelectionPopup>().BackButton);
				game.Click(Get<Button>(settings, "_cancelButton"));
				game.StepSeconds(2f);
				Assert.True(game.ScreenManager.IsShowingScreen<SelectionPanel>());
				// Once the popup and settings are closed, the label holds the new translation,
				// which differs from the old text.
				Assert.Equal(LocalizationManager.GetTranslation(term), nameLabel.text);
				Assert.NotEqual(before, nameLabel.text);
			}
		}

		[Fact]
		public void ResetWipesProgress()
		{
			using (var game = new Game())
			{
				var settings = OpenSettings(game, game.ToSelection());
				MusicToggle(settings).isOn = false;
				// Progress to wipe: music off, ten coins spent, and the tutorial already done on
				// reaching selection.
				CoinManager.Instance.TryConsumeCost(10);
				Assert.True(Manager.UserStats.HasCompletedTutorial);

				game.Click(Get<Button>(settings, "_resetUserButton"));
				var confirm = UnityEngine.Object.FindObjectOfType<GenericPopup>();
				game.Click(confirm.SubmitButton);
				game.StepSeconds(1f);
				// After confirming, a notice popup shows, and stats, settings, coins and lifts are
				// back at their start values.
				Assert.True(game.ScreenManager.IsShowingAnyPopup(), "no reset notice");
				Assert.False(Manager.UserStats.HasCompletedTutorial);
				Assert.True(Manager.Settings.UseMusic);
				Assert.Equal(ContentManager.GameConstants.StartValues.InitialCoinBalance, CoinManager.Instance.CurrentBalance);
				Assert.Single(Manager.OwnedLifts);

				game.Restart();
				// A restart with wiped stats opens straight into a stage, shown by the HUD, as for
				// a new player.
				Assert.True(game.StepUntil(() => game.ScreenManager != null && game.ScreenManager.IsShowingScreen<HUDPanel>(), 20f), "a wiped player starts in the tutorial");
			}
		}

		[Fact]
		public void RestorePurchasesGivesBackABoughtLiftAfterAReset()
		{
			// TestStore is shared state; it is reset before and after so purchases do not carry
			// between tests.
			TestStore.Reset();
			try
			{
				using (var game = new Game())
				{
					var settings = OpenSettings(game, game.ToSelection());
					// The next purchase is approved, so buying lift 3 with money adds it to the
					// owned lifts at once.
					var freighter = ContentManager.Lifts.GetItemById("3");
					TestStore.ApproveNextPurchase();
					Manager.BuyLiftForMoney(freighter, null);
					Assert.Contains(Manager.OwnedLifts, l => l.LiftId == freighter.Id);

					// Reset removes it locally, and a restart alone does not bring it back.
					game.Click(Get<Button>(settings, "_resetUserButton"));
					game.Click(UnityEngine.Object.FindObjectOfType<GenericPopup>().SubmitButton);
					Assert.DoesNotContain(Manager.OwnedLifts, l => l.LiftId == freighter.Id);

					// On the next start (as on a new device) the store account still holds the purchase.
					game.Restart();
					settings = OpenSettings(game, game.ToSelection());
					Assert.DoesNotContain(Manager.OwnedLifts, l => l.LiftId == freighter.Id);
					// Restoring asks the store account for earlier purchases, gives the lift back
					// and shows the success popup.
					game.Click(Get<Button>(settings, "_resetIapButton"));
					Assert.Contains(Manager.OwnedLifts, l => l.LiftId == freighter.Id);
					var result = UnityEngine.Object.FindObjectOfType<GenericPopup>();
					Assert.Equal(ScriptLocalization.Popups.IAPSuccessHead, Get<TMPro.TextMeshProUGUI>(result, "_headlineLabel").text);
				}
			}
			finally
			{
				TestStore.Reset();
			}
		}

		[Fact]
		public void SendLogsReachesALocalListenerThroughTheProxy()
		{
			// Port 0 picks a free port; Receive starts waiting before the game exists, so the logs
			// post cannot arrive unheard.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var received = Receive(listener);
			var proxy = WWW.Proxy;
			// Pointing the proxy at the listener puts the full target address in the request line.
			WWW.Proxy = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
			try
			{
				using (var game = new Game())
				{
					var settings = OpenSettings(game, game.ToSelection());
					game.Click(Get<Button>(settings, "_sendLogsButton"));
					Assert.True(game.ScreenManager.IsShowingAnyPopup(), "no logs popup");
					// Waits in real time for Receive to finish reading the request.
					Assert.True(received.Wait(TimeSpan.FromSeconds(10)), "nothing reached the listener");
					// The post goes to the log input and carries a LogSummary form field.
					Assert.StartsWith("POST http://logs-01.loggly.com/inputs/", received.Result);
					Assert.Contains("LogSummary=", received.Result);
				}
			}
			finally
			{
				WWW.Proxy = proxy;
				listener.Stop();
			}
		}

		/// <summary>
		/// The first request the listener gets (head and body), answered with 200.
		/// </summary>
		private static async Task<string> Receive(TcpListener listener)
		{
			// Accepts one connection only; any later request gets no answer.
			using (var client = await listener.AcceptTcpClientAsync())
			using (var stream = client.GetStream())
			{
				var text = new StringBuilder();
				var buffer = new byte[8192];
				while (true)
				{
					// Reads until the head's blank line is seen and the body after it reaches
					// Content-Length, or until the client closes.
					var read = await stream.ReadAsync(buffer, 0, buffer.Length);
					if (read == 0)
					{
						break;
					}
					text.Append(Encoding.UTF8.GetString(buffer, 0, read));
					var all = text.ToString();
					var end = all.IndexOf("\r\n\r\n", StringComparison.Ordinal);
					if (end < 0)
					{
						continue;
					}
					var length = all.Substring(0, end).Split("\r\n").Where(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
						.Select(h => int.Parse(h.Substring(15).Trim())).FirstOrDefault();
					// Bytes after the blank line (end plus the 4 bytes of CRLF CRLF) against
					// Content-Length; e.g. 200 bytes with the head ending at 150 leaves 46 body
					// bytes.
					if (Encoding.UTF8.GetByteCount(all) - end - 4 >= length)
					{
						break;
					}
				}
				// The 200 goes out only after the whole request is read, and the connection then
				// closes.
				var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
				await stream.WriteAsync(reply, 0, reply.Length);
				return text.ToString();
			}
		}
	}
}
