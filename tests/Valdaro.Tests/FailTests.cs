/*
 * These tests drive runs to failure and check the game-over panel and what follows it. HoldUpUntil
 * closes any popup and requests an upward move before every frame, keeping the lift away from the
 * floors until passengers die or time or thrust runs out. HoldUpUntilGameOver then lets two more
 * game seconds pass. The panel, its buttons and its reason label are looked up afresh, by private
 * field name, on each use. Covered are each fail reason, an ad revive then a coin revive, too few
 * coins, restart and quit, and lives carried into the next objective; stage tweaks go through
 * Player.WithStage.
 */
using System;
using System.IO;
using System.Linq;
using Fox.UI;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Host;
using Valdaro.Services;
using Valdaro.UI;
using Valdaro.Visuals;
using Xunit;

namespace Valdaro.Tests
{
	public class FailTests
	{
		/// <summary>
		/// Found on each access, so it always refers to the panel currently in the scene.
		/// </summary>
		private static GameOverPanel Panel => UnityEngine.Object.FindObjectOfType<GameOverPanel>();

		/// <summary>
		/// The player keeps the lift up at the top, away from every floor (closing any popup), until the condition holds.
		/// </summary>
		private static bool HoldUpUntil(Game game, GameManager gameManager, System.Func<bool> condition)
		{
			// The lambda runs before each frame, so the popup close and the up request repeat
			// every frame for up to 150 game seconds.
			return game.StepUntil(() =>
			{
				Player.ClosePopup();
				gameManager.RequestUpMove();
				return condition();
			}, 150f);
		}

		/// <summary>
		/// Holds the lift up until the game-over panel shows.
		/// </summary>
		private static bool HoldUpUntilGameOver(Game game, GameManager gameManager)
		{
			if (!HoldUpUntil(game, gameManager, () => game.ScreenManager.IsShowingScreen<GameOverPanel>()))
			{
				return false;
			}
			game.StepSeconds(2f);
			return true;
		}

		private static void Press(Game game, string button)
		{
			// Click invokes the button's handlers and then runs one frame.
			game.Click(Placeholders.Get<Button>(Panel, button));
		}

		private static string Reason => Placeholders.Get<TextMeshProUGUI>(Panel, "_gameOverReasonLabel").text;

		private static bool Shown(string button)
		{
			return Placeholders.Get<Button>(Panel, button).gameObject.activeSelf;
		}

		[Fact]
		public void PassengersDyingOfImpatienceEndTheRunOnTheGameOverPanel()
		{
			using (var game = new Game())
			{
				var gameManager = Player.StartRun(game);
				var objective = gameManager.StageSession.CurrentObjective;
				var died = 0;
				// Subscribed before play so that every death is counted.
				gameManager.PassengerDied += () => died++;

				Assert.True(HoldUpUntilGameOver(game, gameManager), "no game over");

				// The deaths equal MaximumDeathCount and no lives remain, so the run ends exactly
				// at the limit.
				Assert.Equal(objective.Objective.MaximumDeathCount, died);
				Assert.Equal(0, objective.RemainingLives);
				Assert.Equal(FailReason.TooManyDead, objective.FailedData.Reason);
				Assert.Equal(SessionState.GameOver, gameManager.StageSession.State);
				Assert.Equal(ScriptLocalization.GameOverPanel.TooManyDead, Reason);
				// Losing by deaths offers lives, by coins and by ad, but never extra time.
				Assert.True(Shown("_coinLivesButton") && Shown("_adLivesButton"), "no revive offers");
				Assert.False(Shown("_coinTimeButton") || Shown("_adTimeButton"), "time offers for lives");
			}
		}

		[Fact]
		public void RunningOutOfTimeOrThrustEndsTheRun()
		{
			using (var game = new Game())
			{
				Player.WithStage(stage =>
				{
					// Six seconds of time with a thrust allowance of 0; the run must still end by
					// time, with lives left.
					stage.Objectives[0].MaxTime = 6;
					stage.ThrustAllowance = 0;
				}, () =>
				{
					var gameManager = Player.StartRun(game);
					Assert.True(gameManager.StageSession.HasTimeLimit);
					Assert.True(HoldUpUntilGameOver(game, gameManager), "no game over");
					Assert.Equal(FailReason.TimeDepleted, gameManager.StageSession.CurrentObjective.FailedData.Reason);
					// Remaining time stops at zero rather than going negative.
					Assert.Equal(0f, gameManager.StageSession.RemainingTimeInSeconds);
					Assert.True(gameManager.StageSession.CurrentObjective.RemainingLives > 0);
					Assert.Equal(ScriptLocalization.GameOverPanel.TimeDepleted, Reason);
					Assert.True(Shown("_coinTimeButton") && Shown("_adTimeButton"), "no revive offers");
				});
			}
			using (var game = new Game())
			{
				Player.WithStage(stage => stage.ThrustAllowance = 3, () =>
				{
					var gameManager = Player.StartRun(game);
					Assert.True(HoldUpUntilGameOver(game, gameManager), "no game over");
					Assert.Equal(FailReason.ThrustDepleted, gameManager.StageSession.CurrentObjective.FailedData.Reason);
					Assert.Equal(0f, gameManager.StageSession.RemainingThrust);
					Assert.True(gameManager.StageSession.CurrentObjective.RemainingLives > 0);
					Assert.InRange(gameManager.StageSession.CurrentObjective.ElapsedTime, 2.9f, 10f);
				});
			}
		}

		[Fact]
		public void RevivingByAdThenWithCoinsGivesLivesAndPlayGoesOn()
		{
			using (var game = new Game())
			{
				// Started with 500, unlike the too-few-coins test, so the balance can pay the coin
				// revive later.
				var gameManager = Player.StartRun(game, 500);
				var objective = gameManager.StageSession.CurrentObjective;
				var constants = ContentManager.GameConstants;
				Assert.True(HoldUpUntilGameOver(game, gameManager), "no game over");

				Press(game, "_adLivesButton");
				Assert.True(game.StepUntil(() => gameManager.StageSession.IsRunning && game.ScreenManager.IsShowingScreen<HUDPanel>(), 10f), "play doesn't resume after the ad");
				Assert.Equal(constants.GetLivesForReviveMethod(ReviveMethod.WatchedAd, objective.Objective), objective.RemainingLives);
				// The revive continues the same objective object rather than starting a new one.
				Assert.Same(objective, gameManager.StageSession.CurrentObjective);

				// The ad is offered once per reason; the next failure offers coins only, at the cost the panel shows.
				Assert.True(HoldUpUntilGameOver(game, gameManager), "no second game over");
				// After the ad was used, a second failure hides the ad button.
				Assert.False(Shown("_adLivesButton"), "a second ad revive offered");
				var coins = UnityEngine.Object.FindObjectOfType<CoinManager>();
				var balance = coins.CurrentBalance;
				var cost = gameManager.Session.CurrentReviveCost;
				// The label shows the cost in "n0" format, with group separators and no decimals.
				Assert.Equal(cost.ToString("n0"), Placeholders.Get<TextMeshProUGUI>(Panel, "_coinLivesLabel").text);
				Press(game, "_coinLivesButton");
				// The cost is taken at the click, before any frame of play.
				Assert.Equal(balance - cost, coins.CurrentBalance);
				Assert.True(game.StepUntil(() => gameManager.StageSession.IsRunning && game.ScreenManager.IsShowingScreen<HUDPanel>(), 10f), "play doesn't resume after paying");
				Assert.Equal(constants.GetLivesForReviveMethod(ReviveMethod.UseCoins, objective.Objective), objective.RemainingLives);
				// The cost is positive and rises after each paid revive.
				Assert.True(cost > 0 && gameManager.Session.CurrentReviveCost > cost, "the next revive costs no more");
			}
		}

		[Fact]
		public void WithTooFewCoinsTheCoinReviveOpensTheStore()
		{
			using (var game = new Game())
			{
				var gameManager = Player.StartRun(game);
				Assert.True(HoldUpUntilGameOver(game, gameManager), "no game over");
				var balance = UnityEngine.Object.FindObjectOfType<CoinManager>().CurrentBalance;
				// A default wallet cannot pay the first revive.
				Assert.True(balance < gameManager.Session.CurrentReviveCost);

				Press(game, "_coinLivesButton");
				// Pressing the coin button then opens the store; the run stays over and no coins
				// move.
				Assert.True(game.ScreenManager.IsShowingScreen<CoinStorePanel>());
				Assert.Equal(SessionState.GameOver, gameManager.StageSession.State);
				Assert.Equal(balance, UnityEngine.Object.FindObjectOfType<CoinManager>().CurrentBalance);
			}
		}

		[Fact]
		public void RestartStartsTheStageOverAndQuitGoesBackToTheMenu()
		{
			using (var game = new Game())
			{
				var gameManager = Player.StartRun(game);
				// Kept to tell the restarted session apart from the failed one.
				var failed = gameManager.StageSession;
				Assert.True(HoldUpUntilGameOver(game, gameManager), "no game over");

				Press(game, "_restartButton");
				Assert.True(game.StepUntil(() => gameManager.StageSession != failed && gameManager.StageSession.IsRunning, 20f), "no new run");
				var objective = gameManager.StageSession.CurrentObjective;
				// The restart begins at the stage's first objective with full lives and no
				// deliveries.
				Assert.Equal(failed.Stage.Objectives[0].Id, objective.Objective.Id);
				Assert.Equal(objective.Objective.MaximumDeathCount, objective.RemainingLives);
				Assert.Equal(0, gameManager.StageSession.PassengersDelivered);
				Assert.True(game.ScreenManager.IsShowingScreen<HUDPanel>());

				Assert.True(HoldUpUntilGameOver(game, gameManager), "no game over after the restart");
				Press(game, "_menuButton");
				// The menu button raises a popup, and its BackButton is what leads to the
				// selection panel here.
				var popup = UnityEngine.Object.FindObjectOfType<GenericPopup>();
				game.Click(popup.BackButton);
				Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<SelectionPanel>(), 5f), "not back at the menu");
				// Leaving clears the session and removes every passenger visual.
				Assert.Null(gameManager.Session);
				Assert.Empty(UnityEngine.Object.FindObjectsOfType<PassengerVisual>());
			}
		}

		[Fact]
		public void LivesLeftCarryIntoTheNextObjective()
		{
			using (var game = new Game())
			{
				// The second objective would grant more lives of its own; no pickups, as a life picked up on the way counts too.
				Player.WithStage(stage =>
				{
					// The second objective gets two more lives than the first, so carried lives
					// can be told from a fresh count.
					stage.Objectives[1].MaximumDeathCount = stage.Objectives[0].MaximumDeathCount + 2;
					stage.AvailablePickups = new string[0];
				}, () =>
				{
					var gameManager = Player.StartRun(game);
					var first = gameManager.StageSession.CurrentObjective;

					Assert.True(Player.PlayUntil(game, () => gameManager.StageSession.CurrentObjective != first, 150f), "the objective isn't completed");

					var next = gameManager.StageSession.CurrentObjective;
					// At least one life must be left, fewer than the next objective's maximum.
					Assert.InRange(first.RemainingLives, 1, next.Objective.MaximumDeathCount - 1);
					Assert.Equal(first.RemainingLives, next.RemainingLives);

					// The HUD's hearts beyond the lives carried over show used, and one more death uses the next.
					var hud = UnityEngine.Object.FindObjectOfType<HUDPanel>();
					var hearts = Placeholders.Get<Transform>(hud, "_topBarLivesParent");
					Assert.True(game.StepUntil(() => hearts.childCount == next.Objective.MaximumDeathCount, 10f), "no hearts for the next objective");
					// A heart counts as full when it is not consumed and its fill is visible
					// (alpha above 0).
					int Full() => hearts.GetComponentsInChildren<UILife>().Count(h => !h.Consumed && h.FillImage.color.a > 0f);
					Assert.Equal(next.RemainingLives, Full());
					var died = false;
					gameManager.PassengerDied += () => died = true;
					// (checked at that death's frame, before another may follow)
					Assert.True(HoldUpUntil(game, gameManager, () => died), "no passenger died");
					// One death takes exactly one life from the carried count, and one heart from
					// the HUD.
					Assert.Equal(first.RemainingLives - 1, next.RemainingLives);
					Assert.Equal(next.RemainingLives, Full());
				});
			}
		}
	}
}
