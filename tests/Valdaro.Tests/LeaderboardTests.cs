/*
 * Tests the leaderboard panel against an in-process game-services server. Each test empties the
 * server, seeds scores under "TOP_PLAYERS", opens the board from the selection screen, and checks
 * which objects are active and what the labels read. The server's data and its SignInAllowed
 * switch live in static members, so they carry over between tests. That is why every test clears
 * the server first.
 */
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valdaro.UI;
using Xunit;
using static Valdaro.Host.Placeholders;
using Server = VoxelBusters.NativePlugins.GameServices;

namespace Valdaro.Tests
{
	public class LeaderboardTests
	{
		/// <summary>
		/// Clicks the leaderboard button on the selection screen and asserts the panel is the
		/// screen shown before returning it.
		/// </summary>
		private static LeaderboardPanel OpenBoard(Game game)
		{
			game.Click(Get<Button>(game.ToSelection(), "_leaderboardButton"));
			Assert.True(game.ScreenManager.IsShowingScreen<LeaderboardPanel>());
			return Object.FindObjectOfType<LeaderboardPanel>();
		}

		/// <summary>
		/// Reads the text of a private TextMeshPro label field, so rows can be compared as plain
		/// strings.
		/// </summary>
		private static string Label(Component owner, string field)
		{
			return Get<TextMeshProUGUI>(owner, field).text;
		}

		[Fact]
		public void ConnectSignsInPostsTheBestScoreAndRanksThePlayerOnTheGlobalBoard()
		{
			Server.ClearServer();
			Server.PostToServer("TOP_PLAYERS", "ana", "Ana", 90000);
			Server.PostToServer("TOP_PLAYERS", "bo", "Bo", 3000);
			Server.PostToServer("TOP_PLAYERS", "cy", "Cy", 1200);
			using (var game = new Game())
			{
				var panel = OpenBoard(game);
				Assert.True(Get<GameObject>(panel, "_notConnectedToGameCenterGO").activeSelf);
				Assert.False(Get<GameObject>(panel, "_highScoresPanelGO").activeSelf);

				game.Click(Get<Button>(panel, "_connectToGameServicesButton"));
				// Sign-in and the posting of the score take frames to finish, so the test steps
				// until the player's row turns on, for up to 5 seconds.
				Assert.True(game.StepUntil(() => Get<LeaderboardItem>(panel, "_myPlayerItem").gameObject.activeSelf, 5f), "no board");
				Assert.False(Get<GameObject>(panel, "_notConnectedToGameCenterGO").activeSelf);
				Assert.True(Get<GameObject>(panel, "_highScoresPanelGO").activeSelf);
				// The player's best score (none yet) went to the server and ranks last.
				var mine = Get<LeaderboardItem>(panel, "_myPlayerItem");
				// The seeded scores are 90000, 3000 and 1200, and the player posts 0. So the
				// player ranks 4th, which puts them in the not-top-3 variant checked next.
				Assert.Equal(new[] { "Player", "0", "4" }, new[] { Label(mine, "_nameLabel"), Label(mine, "_scoreLabel"), Label(mine, "_placementLabel") });
				Assert.True(Get<GameObject>(panel, "_localPlayerBottomImageNotTop3GO").activeSelf);
				Assert.False(Get<GameObject>(panel, "_localPlayerBottomImageTop3GO").activeSelf);
				Assert.Equal("4", Label(panel, "_localPlayerBottomImageNotTop3Label"));
				// The best on top, the rest in the list under it, best first.
				var top = Get<LeaderboardItem>(panel, "_topPlayerItem");
				// "N0" uses the current culture's digit grouping, so the expected text matches the
				// label in any locale.
				Assert.Equal(new[] { "Ana", 90000.ToString("N0"), "1" }, new[] { Label(top, "_nameLabel"), Label(top, "_scoreLabel"), Label(top, "_placementLabel") });
				// The top and own rows are LeaderboardItems too, so they are excluded to leave
				// only the list rows.
				var rows = panel.GetComponentsInChildren<LeaderboardItem>().Where(i => i != top && i != mine).ToArray();
				Assert.Equal(new[] { "2 Bo", "3 Cy", "4 Player" }, rows.Select(r => Label(r, "_placementLabel") + " " + Label(r, "_nameLabel")));
			}
		}

		[Fact]
		public void ASignedInPlayersStageScoreIsPostedAndRanksOnTheBoard()
		{
			Server.ClearServer();
			Server.PostToServer("TOP_PLAYERS", "ana", "Ana", 90000);
			Server.PostToServer("TOP_PLAYERS", "cy", "Cy", 10);
			using (var game = new Game())
			{
				// The same run every time: the player's play is not always a winning one.
				Random.InitState(3);
				game.Click(Get<Button>(OpenBoard(game), "_connectToGameServicesButton"));
				// The next start signs in again by itself; the player completes a stage.
				game.Restart();
				var gameManager = Player.StartRun(game, 1000);
				Assert.True(Finisher.PlayStage(game, gameManager), "the stage isn't completed");
				var score = gameManager.UserStats.HighestScore;
				// Beating Cy's 10 places the player between Ana and Cy. That gives placement "2"
				// and the top-3 image checked below.
				Assert.True(score > 10);

				game.Restart();
				var panel = OpenBoard(game);
				Assert.False(Get<GameObject>(panel, "_notConnectedToGameCenterGO").activeSelf);
				var mine = Get<LeaderboardItem>(panel, "_myPlayerItem");
				Assert.True(game.StepUntil(() => mine.gameObject.activeSelf, 5f), "no board");
				Assert.Equal(new[] { score.ToString("N0"), "2" }, new[] { Label(mine, "_scoreLabel"), Label(mine, "_placementLabel") });
				Assert.True(Get<GameObject>(panel, "_localPlayerBottomImageTop3GO").activeSelf);
				Assert.Equal("2", Label(panel, "_localPlayerBottomImageTop3Label"));
			}
		}

		[Fact]
		public void RefusedSignInShowsTheFailPopupAndPostsNothing()
		{
			Server.ClearServer();
			// The refusal is a static setting, so it is put back in finally. Otherwise later tests
			// could not sign in whenever an assertion here throws.
			Server.SignInAllowed = false;
			try
			{
				using (var game = new Game())
				{
					var panel = OpenBoard(game);
					game.Click(Get<Button>(panel, "_connectToGameServicesButton"));
					Assert.True(game.StepUntil(() => Object.FindObjectOfType<GenericPopup>() != null, 2f), "no popup");
					Assert.Equal(ScriptLocalization.Leaderboards.NoConnection, Label(Object.FindObjectOfType<GenericPopup>(), "_infoTextLabel"));
					Assert.True(Get<GameObject>(panel, "_notConnectedToGameCenterGO").activeSelf);
					Assert.False(Get<LeaderboardItem>(panel, "_myPlayerItem").gameObject.activeSelf);
					// A failed sign-in must also dismiss the loading panel, not just show the
					// popup.
					Assert.False(game.ScreenManager.IsShowingLoadingPanel);
				}
			}
			finally
			{
				Server.SignInAllowed = true;
			}
		}
	}
}
