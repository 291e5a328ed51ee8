using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Valdaro.Gameplay;
using Valdaro.Host;
using Valdaro.Services;
using Valdaro.UI;
using Xunit;

namespace Valdaro.Tests
{
	public class TutorialTests
	{
		[Fact]
		public void NewPlayerPlaysTheTutorialToTheSelectionPanel()
		{
			using (var game = new Game())
			{
				var player = new Pilot(game);
				var popups = new List<string>();
				player.Started();
				var tutorial = Object.FindObjectOfType<TutorialManager>();
				tutorial.ReadyForInput += () => popups.Add(GameManager.Instance.StageSession.CurrentObjective.Objective.Id);
				var buttonEffects = 0;
				tutorial.ShowButtonFx += withBackground => buttonEffects++;

				// The first passenger boards on its own; the popup explains, and only its closing brings the controls.
				Assert.False(player.ControlsShown);
				player.ClosePopupWhenShown();
				Assert.True(game.StepUntil(() => player.ControlsShown, 2f), "no controls after the first popup");
				Assert.True(player.PlayUntil(() => GameManager.Instance.StageSession.CurrentObjective.Objective.Id == "2", 60f), "objective 1 not done");
				// Closed at once, before its pause comes, the second popup leaves the game running.
				Assert.True(player.PlayUntil(() => Object.FindObjectOfType<TutorialPopup>() != null, 40f), "no second popup");
				game.Click(Object.FindObjectOfType<TutorialPopup>().BackButton);
				game.StepSeconds(1f);
				Assert.True(GameManager.Instance.StageSession.IsRunning, "paused with no popup");
				Assert.True(player.PlayUntil(() => GameManager.Instance.StageSession.IsCompleted, 90f), "tutorial not completed");
				Assert.Equal(new[] { "1", "2" }, popups);
				// Only the first explanation points at the control.
				Assert.Equal(1, buttonEffects);

				var gift = player.ClaimGift();
				Assert.Equal("TutorialGift", gift);
				// It opened as the capsule lift, closed and rising, its pilot shown and cheering.
				var capsule = Object.FindObjectOfType<Visuals.CapsuleSpecialEffects>();
				Assert.Equal((false, true), (capsule.Animator.GetBool("Open"), capsule.Animator.GetBool("IsGoingUp")));
				var pilot = Assert.Single(Placeholders.Get<List<GameObject>>(capsule, "_objectsToShowOnGifting"));
				Assert.True(pilot.activeInHierarchy);
				Assert.Equal(Placeholders.Get<int>(pilot.GetComponent<Animation.CelebrationAnimation>(), "_celebrationID"), pilot.GetComponent<Animator>().GetInteger("celebrationAnimID"));
				Assert.True(GameManager.Instance.UserStats.HasCompletedTutorial);
				Assert.Contains(GameManager.Instance.OwnedLifts, l => l.LiftId == "2");
				Assert.Equal("2", GameManager.Instance.CurrentLiftProfile.Id);

				var progress = Object.FindObjectOfType<ProgressPanel>(true);
				Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<ProgressPanel>() && Placeholders.Get<Button>(progress, "_menuButton").gameObject.activeInHierarchy, 10f), "no progress panel");
				game.StepSeconds(6f);
				game.Click(Placeholders.Get<Button>(progress, "_menuButton"));
				Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<PassengerUnlockPanel>(), 3f), "no passenger unlock panel");
				var unlock = Object.FindObjectOfType<PassengerUnlockPanel>();
				game.StepSeconds(4f);
				player.ClosePopups();
				game.StepSeconds(1f);
				game.Click(Placeholders.Get<Button>(unlock, "_menuButton"));
				Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<SelectionPanel>(), 3f), "no selection panel");
				game.StepSeconds(1f);
				// The screens it went through are gone.
				Assert.False(progress.gameObject.activeSelf);
				Assert.False(unlock.gameObject.activeSelf);

				// From now on the game starts at the menu, with the gift's lift.
				game.Restart();
				Assert.True(game.StepUntil(() => game.ScreenManager != null && game.ScreenManager.IsShowingScreen<SelectionPanel>(), 20f), "the next start is not at the menu");
				Assert.Null(GameManager.Instance.StageSession);
				Assert.Equal("2", GameManager.Instance.CurrentLiftProfile.Id);
				Assert.True(game.Errors.Count == 0, string.Join("\n", game.Errors));
			}
		}

		[Fact]
		public void FailingInTheTutorialRestartsTheObjective()
		{
			using (var game = new Game())
			{
				var player = new Pilot(game);
				player.Started();
				player.ClosePopupWhenShown();
				Assert.True(player.PlayUntil(() => GameManager.Instance.StageSession.CurrentObjective.Objective.Id == "2", 60f), "objective 1 not done");
				var session = GameManager.Instance.StageSession;
				var objective = session.CurrentObjective;
				var failed = 0;
				var restarted = 0;
				GameManager.Instance.GameOver += d => failed++;
				GameManager.Instance.SessionRestarted += s => restarted++;

				// Left waiting too long, a passenger gives up: the tutorial's one life is gone.
				// The player holds the lift up at the top, where nobody boards, whichever floor they come out on.
				// (Should a popup pause the game meanwhile, it is read and closed.)
				var frame = 0;
				player.Press(1);
				Assert.True(game.StepUntil(() =>
				{
					if (frame++ % 60 == 59 && !session.IsRunning && failed == 0)
					{
						player.ClosePopups();
					}
					return failed > 0;
				}, 60f), "no failure");
				player.Press(0);
				Assert.Equal(0, objective.RemainingLives);
				Assert.False(session.IsRunning);
				Assert.Null(Object.FindObjectOfType<GameOverPanel>());
				Assert.True(game.StepUntil(() => restarted > 0 && session.IsRunning, 5f), "not restarted");
				Assert.Same(objective, session.CurrentObjective);
				Assert.Equal(1, objective.RemainingLives);
				Assert.Equal(0, objective.DeadPassengers);
				Assert.True(game.StepUntil(() => objective.Levels.SelectMany(l => l.Passengers).Any(p => p.State == PassengerState.Walking), 10f), "no passengers after the restart");

				// Played this time, it completes the tutorial.
				player.ClosePopupWhenShown();
				Assert.True(player.PlayUntil(() => session.IsCompleted, 90f), "tutorial not completed after the restart");
				Assert.Equal(1, failed);
			}
		}
	}
}
