using System;
using System.IO;
using Firebase.TestLab;
using Fox.Helpers;
using Fox.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Valdaro.Services;
using Xunit;
using Object = UnityEngine.Object;

namespace Valdaro.Tests
{
	public class ServicesTests
	{
		private static bool Ready() => GameManager.Instance != null && GameManager.Instance.IsReady;

		[Fact]
		public void SavesArePlainInADebugBuildAndEncryptedInARelease()
		{
			using (var game = new Game())
			{
				var debugProfile = Path.Combine(game.DataPath, "Debug", "profile.ld");
				Assert.True(game.StepUntil(() => File.Exists(debugProfile), 20f), "no profile saved");
				var plain = JObject.Parse(File.ReadAllText(debugProfile));
				Assert.Equal(1, (int)plain["AppSessionCount"]);
			}

			Debug.SetDebugBuild(false);
			try
			{
				using (var game = new Game())
				{
					var releaseProfile = Path.Combine(game.DataPath, "profile.ld");
					Assert.True(game.StepUntil(() => File.Exists(releaseProfile), 20f), "no profile saved");
					var saved = File.ReadAllText(releaseProfile);
					Assert.ThrowsAny<JsonException>(() => JObject.Parse(saved));
					var app = Object.FindObjectOfType<AppServices>();
					var profile = JObject.Parse(new Encrypter(app.EncryptionKeys, app.EncryptionVector).DecryptString(saved));
					Assert.Equal(1, (int)profile["AppSessionCount"]);

					// Reopened, the game reads its encrypted profile back and counts a second session.
					game.Restart();
					Assert.True(game.StepUntil(Ready, 20f), "no game manager after the restart");
					Assert.Equal(2, GameManager.Instance.SessionCount);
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
			TestLabManager.SetScenario(1);
			try
			{
				using (var game = new Game())
				{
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
					foreach (var platform in new[] { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer, RuntimePlatform.WindowsEditor })
					{
						Application.platform = platform;
						app.OpenAppStore();
					}
					Application.platform = RuntimePlatform.LinuxPlayer;
					Assert.Throws<ArgumentOutOfRangeException>(() => app.OpenAppStore());
				}
				finally
				{
					Application.platform = RuntimePlatform.Android;
				}
				var id = Application.identifier;
				Assert.Equal(new[] { "market://details?id=" + id, "itms-apps://itunes.apple.com/app/" + id, "https://play.google.com/store/apps/details?id=" + id }, Application.OpenedUrls);
			}
		}
	}
}
