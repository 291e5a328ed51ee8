using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Valdaro.Core;
using Valdaro.Host;
using Valdaro.Services;
using Valdaro.UI;
using Xunit;

namespace Valdaro.Tests
{
	public class StageTests
	{
		[Fact]
		public void PlayerCompletesEveryStageToTheEndPanel()
		{
			using (var game = new Game(true))
			{
				// The same run every time: the bot's play is not always a winning one.
				Random.InitState(1);
				var player = StartRun(game);
				var coins = GameManager.Instance.GetCoinManager();

				// Gold Mine: its gift is coins.
				PlayStage(game, player, "Gold Mine");
				var balance = coins.CurrentBalance;
				Assert.Equal("GoldMineGift", player.ClaimGift());
				Assert.True(game.StepUntil(() => coins.CurrentBalance == balance + 150, 3f), "coins not credited: " + coins.CurrentBalance);

				// The tower's progress, then the passengers it unlocked, then on to the next stage.
				var progress = Object.FindObjectOfType<ProgressPanel>(true);
				// Its tower: a toggle per stage, the checkpoint marker on the player's checkpoint stage alone, and the stage
				// just unlocked fading in (its lock fades out).
				Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<ProgressPanel>(), 5f), "no progress panel");
				var tower = Placeholders.Get<TowerProgressVisualiser>(progress, "_towerProgressVisualizer");
				Assert.Equal(ContentManager.Stages.Stages.Select(s => s.Id), tower.StageToggles.Select(t => t.Stage));
				Assert.Equal(new[] { GameManager.Instance.UserStats.CheckpointStage }, tower.StageToggles
					.Where(t => t.CheckpointGameObject != null && t.CheckpointGameObject.activeSelf).Select(t => t.Stage));
				float Lock(string stage) => tower.StageToggles.Single(t => t.Stage == stage).Toggle.transform.GetChild(0).GetComponent<Image>().color.a;
				Assert.True(tower.StageToggles.Single(t => t.Stage == "Subway").Toggle.isOn);
				Assert.Equal(1f, Lock("Subway"));
				game.StepSeconds(2.5f);
				Assert.Equal(0f, Lock("Subway"));
				Assert.Equal(1f, Lock("Gold Mine"));
				var completed = ToStageCompletedPanel(game, player);
				game.Click(Placeholders.Get<Button>(completed, "_resumeGameButton"));
				Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<HUDPanel>(), 3f), "no HUD for the next stage");
				Assert.False(progress.gameObject.activeSelf);

				// Subway, the final stage: its gift, then the crown cutscene and the end panel.
				PlayStage(game, player, "Subway");
				balance = coins.CurrentBalance;
				Assert.Equal("SubwayGift", player.ClaimGift());
				Assert.True(game.StepUntil(() => coins.CurrentBalance == balance + 300, 3f), "coins not credited");
				Assert.True(game.StepUntil(() => Object.FindObjectOfType<CutsceneController>() != null, 5f), "no cutscene");
				Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<EndPanel>(), 25f), "no end panel");
				game.StepSeconds(1f);
				Assert.Null(Object.FindObjectOfType<CutsceneController>());
				Assert.True(game.Errors.Count == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void StageGiftIsDoubledOnlyByAnAdWatchedToTheEnd()
		{
			using (var game = new Game(true))
			{
				Random.InitState(1);
				var player = StartRun(game);
				var coins = GameManager.Instance.GetCoinManager();
				PlayStage(game, player, "Gold Mine");
				player.OpenGift();
				var hud = Object.FindObjectOfType<HUDPanel>();
				var doubleUp = Placeholders.Get<Button>(hud, "_doubleCoinsButton");
				Assert.True(doubleUp.gameObject.activeInHierarchy);

				// A skipped ad doubles nothing: the player is told, and may try again.
				Advertisement.NextResult = ShowResult.Skipped;
				try
				{
					game.Click(doubleUp);
					Assert.True(game.StepUntil(() => Object.FindObjectOfType<GenericPopup>() != null, 2f), "no failed-ad popup");
				}
				finally
				{
					Advertisement.NextResult = ShowResult.Finished;
				}
				player.ClosePopups();
				Assert.True(doubleUp.gameObject.activeInHierarchy);

				game.Click(doubleUp);
				game.StepSeconds(2f);
				Assert.False(doubleUp.gameObject.activeInHierarchy);
				var balance = coins.CurrentBalance;
				game.Click(Placeholders.Get<Button>(hud, "_claimGiftButton"));
				Assert.True(game.StepUntil(() => coins.CurrentBalance != balance, 3f), "coins not credited");
				Assert.Equal(balance + 2 * 150, coins.CurrentBalance);

				// This time the player leaves for the menu, confirming the quit.
				var completed = ToStageCompletedPanel(game, player);
				game.Click(Placeholders.Get<Button>(completed, "_menuButton"));
				var confirm = Object.FindObjectOfType<GenericPopup>();
				game.Click(confirm.BackButton);
				Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<SelectionPanel>(), 3f), "not at the menu");
				Assert.Null(GameManager.Instance.StageSession);
			}
		}

		/// <summary>
		/// After the gift: the tower's progress (with the checkpoint offer explained), the passengers the stage unlocked
		/// (with a bio), then the stage-completed panel.
		/// </summary>
		private static StageCompletedPanel ToStageCompletedPanel(Game game, Pilot player)
		{
			Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<ProgressPanel>(), 5f), "no progress panel");
			Assert.True(game.StepUntil(() => Object.FindObjectOfType<SaveCheckpointInfoPopup>() != null, 5f), "no checkpoint explanation");
			game.StepSeconds(1f);
			player.ClosePopups();
			Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<PassengerUnlockPanel>(), 10f), "no passenger unlock panel");
			var unlock = Object.FindObjectOfType<PassengerUnlockPanel>();
			Assert.True(game.StepUntil(() => Object.FindObjectOfType<BioPopup>() != null, 5f), "no passenger bio");
			player.ClosePopups();
			game.StepSeconds(1f);
			game.Click(Placeholders.Get<Button>(unlock, "_menuButton"));
			Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<StageCompletedPanel>(), 3f), "no stage completed panel");
			// (a rating request may come up meanwhile)
			game.StepSeconds(3f);
			player.ClosePopups();
			return Object.FindObjectOfType<StageCompletedPanel>();
		}

		/// <summary>
		/// A player past the tutorial taps Play on the menu.
		/// </summary>
		private static Pilot StartRun(Game game)
		{
			var selection = game.ToSelection();
			game.Click(Placeholders.Get<Button>(selection, "_startGameButton"));
			var player = new Pilot(game);
			player.Started();
			return player;
		}

		/// <summary>
		/// The bot flies the stage's objectives; the player closes what pops up on the way.
		/// </summary>
		private static void PlayStage(Game game, Pilot player, string stage)
		{
			Assert.True(game.StepUntil(() => GameManager.Instance.StageSession != null && GameManager.Instance.StageSession.Stage.Id == stage, 5f), "not at " + stage);
			var session = GameManager.Instance.StageSession;
			var frame = 0;
			var gameOverChecks = 0;
			Assert.True(game.StepUntil(() =>
			{
				if (frame++ % 60 == 59)
				{
					player.ClosePopups();
					if (game.ScreenManager.IsShowingScreen<NewFloorRecordPanel>())
					{
						Placeholders.Get<Button>(Object.FindObjectOfType<NewFloorRecordPanel>(), "_cancelButton").onClick.Invoke();
					}
					// Should the bot fail, the player watches an ad (or pays) to play on.
					var gameOver = Object.FindObjectOfType<GameOverPanel>();
					// (once the panel has shown its offers)
					gameOverChecks = gameOver == null ? 0 : gameOverChecks + 1;
					var revive = gameOverChecks < 2 ? null : new[] { "_adLivesButton", "_adTimeButton", "_coinLivesButton", "_coinTimeButton" }
						.Select(f => Placeholders.Get<Button>(gameOver, f)).FirstOrDefault(b => b.gameObject.activeInHierarchy);
					revive?.onClick.Invoke();
				}
				return session.IsCompleted;
			}, 600f), stage + " not completed: " + session.CurrentObjective.Objective.Id + " " + session.State);
		}
	}
}
