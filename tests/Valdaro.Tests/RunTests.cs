using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fox.UI;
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
	/// <summary>
	/// A player's part in a run: a returning player presses Play, closes the popups and steers the lift with the HUD's
	/// calls (RequestUpMove, RequestDownMove, ResetMove).
	/// </summary>
	internal static class Player
	{
		/// <summary>
		/// A player who has done the tutorial and has the coins (the save says so) presses Play on the selection panel;
		/// returns once the first objective runs.
		/// </summary>
		public static GameManager StartRun(Game game, int coins = 0)
		{
			Returning(game, coins);
			return PlayFromMenu(game);
		}

		/// <summary>
		/// The save of a player who has done the tutorial and has the coins, written before the game's first frame reads it.
		/// </summary>
		public static void Returning(Game game, int coins = 0)
		{
			Directory.CreateDirectory(Path.Combine(game.DataPath, "Debug"));
			File.WriteAllText(Path.Combine(game.DataPath, "Debug", "ucs.ld"), "{\"Balance\":" + coins + "}");
			File.WriteAllText(Path.Combine(game.DataPath, "Debug", "stats.ld"),
				"{\"HasCompletedTutorial\":true,\"CheckpointStage\":\"Gold Mine\",\"UnlockedPassengerTypes\":[" +
				"{\"ColorId\":\"Blue\",\"TypeId\":\"Normal\"},{\"ColorId\":\"Green\",\"TypeId\":\"Normal\"},{\"ColorId\":\"Yellow\",\"TypeId\":\"Normal\"}]}");
		}

		/// <summary>
		/// Waits for the selection panel and presses Play; returns once the first objective runs.
		/// </summary>
		public static GameManager PlayFromMenu(Game game)
		{
			Assert.True(game.StepUntil(() => game.ScreenManager != null && game.ScreenManager.IsShowingScreen<SelectionPanel>(), 20f), "no selection panel");
			game.StepSeconds(2f);
			return Play(game, Object.FindObjectOfType<SelectionPanel>());
		}

		/// <summary>
		/// Presses Play on the selection panel; returns once the first objective runs.
		/// </summary>
		public static GameManager Play(Game game, SelectionPanel selection)
		{
			game.Click(Placeholders.Get<Button>(selection, "_startGameButton"));
			var gameManager = GameManager.Instance;
			Assert.True(game.StepUntil(() => gameManager.StageSession != null && gameManager.StageSession.IsRunning, 20f), "the run doesn't start");
			return gameManager;
		}

		/// <summary>
		/// The first stage after the tutorial as the designer may set it (time limits, lives, spawn intervals and counts,
		/// the thrust allowance, the pickups) for the test, put back afterwards (the content lives on
		/// from game to game in the process, as in one session of the app). Called once the game is made, so the content
		/// it loads points at the host's prefabs.
		/// </summary>
		public static void WithStage(System.Action<Stage> change, System.Action test)
		{
			var stage = ContentManager.Stages.Stages.First(s => !s.IsTutorial);
			var objectives = stage.Objectives.Select(o => (o, o.MaxTime, o.MaximumDeathCount, o.PassengerIntervalMin, o.PassengerIntervalMax,
				o.Requirements.Select(r => r.PassengersGenerated).ToArray())).ToList();
			var (thrust, pickups, simultaneous) = (stage.ThrustAllowance, stage.AvailablePickups, stage.MaxSimultaneousPickups);
			change(stage);
			try
			{
				test();
			}
			finally
			{
				foreach (var (objective, time, lives, min, max, requirements) in objectives)
				{
					objective.MaxTime = time;
					objective.MaximumDeathCount = lives;
					objective.PassengerIntervalMin = min;
					objective.PassengerIntervalMax = max;
					for (var i = 0; i < requirements.Length; i++)
					{
						objective.Requirements[i].PassengersGenerated = requirements[i];
					}
				}
				stage.ThrustAllowance = thrust;
				stage.AvailablePickups = pickups;
				Placeholders.Set(stage, "_maxSimultaneousPickups", simultaneous);
			}
		}

		/// <summary>
		/// Plays frames, steering the lift as a player would, until the condition holds (false if it doesn't in time).
		/// </summary>
		public static bool PlayUntil(Game game, System.Func<bool> condition, float maxSeconds)
		{
			var gameManager = GameManager.Instance;
			var frame = 0;
			return game.StepUntil(() =>
			{
				if (condition())
				{
					return true;
				}
				if (frame++ % 3 == 0)
				{
					ClosePopup();
					Steer(gameManager);
				}
				return false;
			}, maxSeconds);
		}

		/// <summary>
		/// A popup open over the game (a new pickup explained) is closed with its back button, once (a hiding one takes no taps).
		/// </summary>
		public static void ClosePopup()
		{
			var popup = Object.FindObjectsOfType<PopupBase>().FirstOrDefault(p => p.PanelCanvas.interactable && p.BackButton != null && p.BackButton.gameObject.activeInHierarchy && p.BackButton.interactable);
			popup?.BackButton.onClick.Invoke();
		}

		/// <summary>
		/// Waits at a floor while its passengers board, fetches whoever is running out of patience, takes riders to a floor
		/// of their colour, else fetches whoever has waited longest.
		/// </summary>
		public static void Steer(GameManager gameManager)
		{
			var session = gameManager.StageSession;
			if (session == null || !session.IsRunning || session.CurrentObjective == null)
			{
				return;
			}
			var lift = session.Lift;
			var objective = session.CurrentObjective;
			var room = lift.Capacity - lift.CurrentLoad;
			var waiting = objective.Levels.SelectMany(l => l.Passengers).Where(p => p.IsInActiveState && p.Type.Weight <= room)
				.OrderByDescending(p => p.ElapsedWaitPercent).ToList();
			var urgent = waiting.FirstOrDefault(p => p.ElapsedWaitPercent > 0.6f);
			ILevel target;
			if (lift.IsDocked && (lift.Passengers.Any(p => p.IsLoading) || waiting.Any(p => p.Platform.ParentLevel == lift.DockedLevel)))
			{
				target = lift.DockedLevel;
			}
			else if (urgent == null && lift.Passengers.Any())
			{
				target = objective.Levels.Where(l => l.HasColorPresent(lift.Passengers[0].Profile)).OrderBy(l => Mathf.Abs(l.YPosition - lift.YPosition)).FirstOrDefault();
			}
			else
			{
				target = waiting.Select(p => p.Platform.ParentLevel).FirstOrDefault();
			}
			FlyTo(gameManager, target);
		}

		/// <summary>
		/// Holds the arrow towards the floor and lets go once the lift is at it (or there is none).
		/// </summary>
		public static void FlyTo(GameManager gameManager, ILevel target)
		{
			var distance = target == null ? 0 : target.YPosition - gameManager.StageSession.Lift.YPosition;
			if (Mathf.Abs(distance) < 0.25f)
			{
				gameManager.ResetMove();
			}
			else if (distance > 0)
			{
				gameManager.RequestUpMove();
			}
			else
			{
				gameManager.RequestDownMove();
			}
		}
	}

	public class RunTests
	{
		/// <summary>
		/// The HUD's requirement counters: passengers still to deliver per colour.
		/// </summary>
		private static Dictionary<string, int> Counters()
		{
			return Object.FindObjectsOfType<UIPassenger>().Where(p => p.gameObject.activeInHierarchy).ToDictionary(p => p.Profile.Id, p => p.Count);
		}

		[Fact]
		public void DeliveringEveryRequiredPassengerCompletesTheObjectiveAndLoadsTheNext()
		{
			using (var game = new Game())
			{
				var gameManager = Player.StartRun(game);
				var stage = gameManager.StageSession;
				var first = stage.CurrentObjective;
				var saved = new List<PassengerSavedData>();
				// The arrivers who count are those right at their arrival (a later colour swap may confuse them).
				var delivered = new List<IPassenger>();
				gameManager.PassengersSaved += s =>
				{
					saved.Add(s);
					delivered.AddRange(s.CorrectArrivers.ToList());
				};
				Assert.Equal(first.Requirements.ToDictionary(r => r.PassengerColorId, r => r.Count), Counters());

				Assert.True(Player.PlayUntil(game, () => stage.CurrentObjective != first, 150f), "the objective isn't completed");

				Assert.True(first.HasAllRequirementsFulfilled);
				Assert.Equal(delivered.Count, stage.PassengersDelivered);
				foreach (var requirement in first.Requirements)
				{
					var ofColour = delivered.Count(p => p.Profile.Id == requirement.PassengerColorId);
					Assert.True(ofColour >= requirement.Count, requirement.PassengerColorId);
					Assert.Equal(requirement.Count - ofColour, first.RemainingRequirements[requirement]);
				}
				Assert.True(saved.Sum(s => s.Score) > 0);
				Assert.Equal(saved.Sum(s => s.Score), stage.DeliveredPassengersBonus);

				// The next objective loads, runs, and its requirements show on the HUD's counters.
				var next = stage.CurrentObjective;
				Assert.NotEqual(first.Objective.Id, next.Objective.Id);
				var required = next.Requirements.ToDictionary(r => r.PassengerColorId, r => r.Count);
				Assert.True(game.StepUntil(() => next.IsActiveAndRunning && stage.IsRunning && Counters().OrderBy(c => c.Key).SequenceEqual(required.OrderBy(c => c.Key)), 20f), "the next objective doesn't run");
				Assert.Empty(game.Errors);
			}
		}

		[Fact]
		public void AnObjectiveWithoutSpawnIntervalSpawnsEveryPassengerAtTheStart()
		{
			using (var game = new Game())
			{
				Player.WithStage(stage =>
				{
					var objective = stage.Objectives[0];
					objective.PassengerIntervalMin = objective.PassengerIntervalMax = 0;
					foreach (var requirement in objective.Requirements)
					{
						requirement.PassengersGenerated = requirement.Count;
					}
				}, () =>
				{
					// The same platforms every time: a random pick may find the free platforms taken and wait.
					UnityEngine.Random.InitState(1);
					var gameManager = Player.StartRun(game);
					var objective = gameManager.StageSession.CurrentObjective;
					game.StepSeconds(0.5f);
					// Those spawned on the lift's floor may have boarded already.
					Assert.Equal(objective.Requirements.Sum(r => r.Count), objective.Levels.Sum(l => l.Passengers.Count()) + gameManager.StageSession.Lift.Passengers.Count);
					Assert.True(objective.InstantiationIsComplete);

					// The top floor's two passengers, one on each side, board together: the lift's bounds (what pickups
					// touch) cover both riders.
					var top = objective.Levels.OrderBy(l => l.YPosition).Last();
					var lift = gameManager.StageSession.Lift;
					Assert.True(game.StepUntil(() =>
					{
						Player.ClosePopup();
						Player.FlyTo(gameManager, top);
						return lift.Passengers.Count == 2;
					}, 30f), "no two riders");
					Assert.True(lift.Bounds.min.x < lift.Visual.Bounds.min.x && lift.Bounds.max.x > lift.Visual.Bounds.max.x, lift.Bounds.min.x + " " + lift.Bounds.max.x);
				});
			}
		}

		[Fact]
		public void ThePausePanelsTowerExpanderOpensAndCloses()
		{
			using (var game = new Game())
			{
				Player.StartRun(game);
				game.Click(Placeholders.Get<Button>(Object.FindObjectOfType<HUDPanel>(), "_pauseButton"));
				Assert.True(game.ScreenManager.IsShowingScreen<PausePanel>());
				game.StepSeconds(1f);
				var pause = Object.FindObjectOfType<PausePanel>();
				var holder = Placeholders.Get<RectTransform>(pause, "_expanderHolder");
				var expander = Placeholders.Get<Button>(pause, "_towerExpanderButton");

				// The expander button opens the tower and closes it again; the close button closes it too.
				foreach (var close in new[] { expander, Placeholders.Get<Button>(pause, "_towerExpanderCloseButton") })
				{
					game.Click(expander);
					game.StepSeconds(1f);
					Assert.Equal(1990f, holder.anchoredPosition.y, 1);
					Assert.True(game.ScreenManager.CanvasGroup.interactable);
					game.Click(close);
					game.StepSeconds(1f);
					Assert.Equal(-40f, holder.anchoredPosition.y, 1);
					Assert.True(game.ScreenManager.CanvasGroup.interactable);
				}
				Assert.Empty(game.Errors);
			}
		}
	}
}
