using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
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
			var errors = new List<string>();
			Application.LogCallback log = (condition, stackTrace, type) =>
			{
				if (type == LogType.Exception || type == LogType.Error)
				{
					errors.Add(condition + "\n" + stackTrace);
				}
			};
			Application.logMessageReceived += log;
			using (var game = new Game())
			{
				var player = new TutorialPlayer(game);
				var popups = new List<string>();
				player.Started();
				var tutorial = Object.FindObjectOfType<TutorialManager>();
				tutorial.ReadyForInput += () => popups.Add(GameManager.Instance.StageSession.CurrentObjective.Objective.Id);

				// The first passenger boards on its own; the popup explains, and only its closing brings the controls.
				Assert.False(player.ControlsShown);
				player.ClosePopupWhenShown();
				Assert.True(game.StepUntil(() => player.ControlsShown, 2f), "no controls after the first popup");
				Assert.True(player.PlayUntil(() => GameManager.Instance.StageSession.CurrentObjective.Objective.Id == "2", 60f), "objective 1 not done");
				player.ClosePopupWhenShown();
				Assert.True(player.PlayUntil(() => GameManager.Instance.StageSession.IsCompleted, 90f), "tutorial not completed");
				Assert.Equal(new[] { "1", "2" }, popups);

				var gift = player.ClaimGift();
				Assert.Equal("TutorialGift", gift);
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
			}
			Application.logMessageReceived -= log;
			Assert.Empty(errors);

		}

		[Fact]
		public void FailingInTheTutorialRestartsTheObjective()
		{
			using (var game = new Game())
			{
				var player = new TutorialPlayer(game);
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
				Assert.True(game.StepUntil(() => failed > 0, 60f), "no failure");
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

	/// <summary>
	/// A player of the tutorial: waits for the controls the tutorial hands over, then flies the lift with the HUD's
	/// arrow buttons to the waiting passengers and on to the floor of their colour.
	/// </summary>
	internal sealed class TutorialPlayer
	{
		private readonly Game _game;
		private HUDPanel _hud;
		private int _pressed;

		public TutorialPlayer(Game game)
		{
			_game = game;
		}

		public bool ControlsShown => Placeholders.Get<EventTrigger>(_hud, "_upButton").GetComponent<CanvasGroup>().blocksRaycasts;

		public void Started()
		{
			Assert.True(_game.StepUntil(() => _game.ScreenManager != null && _game.ScreenManager.IsShowingScreen<HUDPanel>(), 20f), "no HUD");
			_hud = Object.FindObjectOfType<HUDPanel>();
		}

		public TutorialPopup ClosePopupWhenShown()
		{
			Assert.True(PlayUntil(() => Object.FindObjectOfType<TutorialPopup>() != null, 40f), "no tutorial popup " + Time.time + " " + GameManager.Instance.StageSession.State + " " + string.Join(",", GameManager.Instance.StageSession.CurrentObjective.Levels.SelectMany(l => l.Passengers).Select(p => p.State)) + " lift " + GameManager.Instance.StageSession.Lift.Passengers.Count + " " + string.Join(",", GameManager.Instance.StageSession.Lift.Passengers.Select(p => p.State)));
			var popup = Object.FindObjectOfType<TutorialPopup>();
			// A player reads it first; the game pauses under it meanwhile.
			_game.StepSeconds(1f);
			Assert.False(GameManager.Instance.StageSession.IsRunning);
			_game.Click(popup.BackButton);
			return popup;
		}

		public void ClosePopups()
		{
			foreach (var popup in Object.FindObjectsOfType<Fox.UI.PopupBase>())
			{
				_game.Click(popup.BackButton);
			}
		}

		/// <summary>
		/// Plays frames until the condition holds; false if it doesn't within the given game seconds.
		/// </summary>
		public bool PlayUntil(System.Func<bool> condition, float maxSeconds)
		{
			return _game.StepUntil(() =>
			{
				Steer();
				return condition();
			}, maxSeconds);
		}

		private void Steer()
		{
			var session = GameManager.Instance.StageSession;
			if (!ControlsShown || session == null || !session.IsRunning)
			{
				Press(0);
				return;
			}
			var lift = session.Lift;
			var levels = session.CurrentObjective.Levels;
			ILevel target = null;
			if (lift.Passengers.Any(p => p.State == PassengerState.EnteringLift))
			{
				// A careful player lets them sit down first.
				target = lift.DockedLevel;
			}
			else if (lift.Passengers.Count > 0)
			{
				target = levels.FirstOrDefault(l => l.Platforms.Any(p => p.HasColorPresent(lift.Passengers[0].Profile)));
			}
			else if (lift.HasAnyRoom)
			{
				target = levels.FirstOrDefault(l => l.Passengers.Any(p => p.State != PassengerState.WalkingAway && p.State != PassengerState.ExitingLift && p.State != PassengerState.Dying));
			}
			if (target == null || lift.DockedLevel == target || Mathf.Abs(target.YPosition - lift.YPosition) < 0.4f)
			{
				Press(0);
				return;
			}
			Press(target.YPosition > lift.YPosition ? 1 : -1);
		}

		/// <summary>
		/// Holds the up (1) or down (-1) arrow, or lets go (0).
		/// </summary>
		public void Press(int direction)
		{
			if (direction == _pressed)
			{
				return;
			}
			var data = new PointerEventData(EventSystem.current);
			if (_pressed != 0)
			{
				Placeholders.Get<EventTrigger>(_hud, _pressed > 0 ? "_upButton" : "_downButton").OnPointerUp(data);
			}
			if (direction != 0)
			{
				Placeholders.Get<EventTrigger>(_hud, direction > 0 ? "_upButton" : "_downButton").OnPointerDown(data);
			}
			_pressed = direction;
		}

		/// <summary>
		/// The outro: flies up to the gift, taps it open, claims it; returns the gift's id.
		/// </summary>
		public string ClaimGift()
		{
			var giftItem = Object.FindObjectOfType<GiftItem>();
			var ready = false;
			giftItem.ReadyToClaim += g => ready = true;
			Press(1);
			Assert.True(_game.StepUntil(() => giftItem.gameObject.activeInHierarchy == false || ready || Collected(giftItem), 20f), "the lift never reached the gift");
			Press(0);
			_game.StepSeconds(1.5f);
			Input.SetMouseButton(0, true);
			PlayerLoopStep();
			Input.SetMouseButton(0, false);
			Assert.True(_game.StepUntil(() => ready, 5f), "the gift never opened");
			var claim = Placeholders.Get<Button>(_hud, "_claimGiftButton");
			var group = Placeholders.Get<CanvasGroup>(_hud, "_claimGiftCanvasGroup");
			Assert.True(_game.StepUntil(() => claim.gameObject.activeInHierarchy && group.interactable, 10f), "no claim button");
			var id = giftItem.Pickup.Id;
			_game.Click(claim);
			return id;
		}

		private static bool Collected(GiftItem gift)
		{
			return gift.transform.parent == GameManager.Instance.GameCamera.transform;
		}

		private static void PlayerLoopStep()
		{
			PlayerLoop.Step();
		}
	}
}
