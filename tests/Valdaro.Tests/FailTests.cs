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
using Xunit;

namespace Valdaro.Tests
{
	public class FailTests
	{
		private static GameOverPanel Panel => UnityEngine.Object.FindObjectOfType<GameOverPanel>();

		/// <summary>
		/// The player keeps the lift up at the top, away from every floor (closing any popup), until the game-over panel
		/// shows.
		/// </summary>
		private static bool HoldUpUntilGameOver(Game game, GameManager gameManager)
		{
			if (!game.StepUntil(() =>
			{
				Player.ClosePopup();
				gameManager.RequestUpMove();
				return game.ScreenManager.IsShowingScreen<GameOverPanel>();
			}, 150f))
			{
				return false;
			}
			game.StepSeconds(2f);
			return true;
		}

		private static void Press(Game game, string button)
		{
			game.Click(Placeholders.Get<Button>(Panel, button));
		}

		private static string Reason => Placeholders.Get<TextMeshProUGUI>(Panel, "_gameOverReasonLabel").text;

		private static bool Shown(string button)
		{
			return Placeholders.Get<Button>(Panel, button).gameObject.activeSelf;
		}

		/// <summary>
		/// The stage's first objective and the stage, as the designer may set them, put back after the test.
		/// </summary>
		private static void WithLimits(int maxTime, int thrust, Action test)
		{
			var stage = ContentManager.Stages.Stages.First(s => !s.IsTutorial);
			var objective = stage.Objectives[0];
			var (oldTime, oldThrust) = (objective.MaxTime, stage.ThrustAllowance);
			objective.MaxTime = maxTime;
			stage.ThrustAllowance = thrust;
			try
			{
				test();
			}
			finally
			{
				objective.MaxTime = oldTime;
				stage.ThrustAllowance = oldThrust;
			}
		}

		[Fact]
		public void PassengersDyingOfImpatienceEndTheRunOnTheGameOverPanel()
		{
			using (var game = new Game())
			{
				var gameManager = Player.StartRun(game);
				var objective = gameManager.StageSession.CurrentObjective;
				var died = 0;
				gameManager.PassengerDied += () => died++;

				Assert.True(HoldUpUntilGameOver(game, gameManager), "no game over");

				Assert.Equal(objective.Objective.MaximumDeathCount, died);
				Assert.Equal(0, objective.RemainingLives);
				Assert.Equal(FailReason.TooManyDead, objective.FailedData.Reason);
				Assert.Equal(SessionState.GameOver, gameManager.StageSession.State);
				Assert.Equal(ScriptLocalization.GameOverPanel.TooManyDead, Reason);
				Assert.True(Shown("_coinLivesButton") && Shown("_adLivesButton"), "no revive offers");
				Assert.False(Shown("_coinTimeButton") || Shown("_adTimeButton"), "time offers for lives");
			}
		}

		[Fact]
		public void RunningOutOfTimeOrThrustEndsTheRun()
		{
			WithLimits(6, 0, () =>
			{
				using (var game = new Game())
				{
					var gameManager = Player.StartRun(game);
					Assert.True(gameManager.StageSession.HasTimeLimit);
					Assert.True(HoldUpUntilGameOver(game, gameManager), "no game over");
					Assert.Equal(FailReason.TimeDepleted, gameManager.StageSession.CurrentObjective.FailedData.Reason);
					Assert.Equal(0f, gameManager.StageSession.RemainingTimeInSeconds);
					Assert.True(gameManager.StageSession.CurrentObjective.RemainingLives > 0);
					Assert.Equal(ScriptLocalization.GameOverPanel.TimeDepleted, Reason);
					Assert.True(Shown("_coinTimeButton") && Shown("_adTimeButton"), "no revive offers");
				}
			});
			WithLimits(0, 3, () =>
			{
				using (var game = new Game())
				{
					var gameManager = Player.StartRun(game);
					Assert.True(HoldUpUntilGameOver(game, gameManager), "no game over");
					Assert.Equal(FailReason.ThrustDepleted, gameManager.StageSession.CurrentObjective.FailedData.Reason);
					Assert.Equal(0f, gameManager.StageSession.RemainingThrust);
					Assert.True(gameManager.StageSession.CurrentObjective.RemainingLives > 0);
					Assert.InRange(gameManager.StageSession.CurrentObjective.ElapsedTime, 2.9f, 10f);
				}
			});
		}
	}
}
