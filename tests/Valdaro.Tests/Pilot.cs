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
	/// <summary>
	/// A player: waits for the controls the game hands over, then flies the lift with the HUD's
	/// arrow buttons to the waiting passengers and on to the floor of their colour.
	/// </summary>
	internal sealed class Pilot
	{
		private readonly Game _game;
		private HUDPanel _hud;
		private int _pressed;

		public Pilot(Game game)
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
			Assert.True(PlayUntil(() => Object.FindObjectOfType<TutorialPopup>() != null, 40f), "no tutorial popup");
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
			var id = OpenGift().Pickup.Id;
			_game.Click(Placeholders.Get<Button>(_hud, "_claimGiftButton"));
			return id;
		}

		/// <summary>
		/// Flies up to the gift and taps it open; returns once the claim button can be tapped.
		/// </summary>
		public GiftItem OpenGift()
		{
			var giftItem = Object.FindObjectOfType<GiftItem>();
			var ready = false;
			giftItem.ReadyToClaim += g => ready = true;
			// The player watches the stage's score count up first.
			_game.StepSeconds(8f);
			Press(1);
			Assert.True(_game.StepUntil(() => Collected(giftItem), 20f), "the lift never reached the gift");
			Press(0);
			_game.StepSeconds(1.5f);
			Input.SetMouseButton(0, true);
			PlayerLoop.Step();
			Input.SetMouseButton(0, false);
			Assert.True(_game.StepUntil(() => ready, 5f), "the gift never opened");
			var claim = Placeholders.Get<Button>(_hud, "_claimGiftButton");
			var group = Placeholders.Get<CanvasGroup>(_hud, "_claimGiftCanvasGroup");
			Assert.True(_game.StepUntil(() => claim.gameObject.activeInHierarchy && group.interactable, 10f), "no claim button");
			return giftItem;
		}

		private static bool Collected(GiftItem gift)
		{
			return gift.transform.parent == GameManager.Instance.GameCamera.transform;
		}
	}
}
