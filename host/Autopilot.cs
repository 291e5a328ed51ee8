using System;
using System.Collections.Generic;
using System.Linq;
using Fox.UI;
using UnityEngine;
using UnityEngine.UI;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.UI;

namespace Valdaro.Host
{
	/// <summary>
	/// With --bot, the player's part the bot player leaves out: it closes popups, flies the lift up to the gift at the
	/// end of a stage and taps to open it, and presses on through the menus, so the game keeps playing stage after stage.
	/// </summary>
	public static class Autopilot
	{
		/// <summary>
		/// The button that goes on from each screen.
		/// </summary>
		private static readonly Dictionary<Type, string> NextButtons = new Dictionary<Type, string>
		{
			{ typeof(HUDPanel), "_claimGiftButton" },
			{ typeof(ProgressPanel), "_menuButton" },
			{ typeof(SelectionPanel), "_startGameButton" },
			{ typeof(GameOverPanel), "_restartButton" },
			{ typeof(StageCompletedPanel), "_resumeGameButton" },
			{ typeof(NewFloorRecordPanel), "_cancelButton" },
			{ typeof(PassengerUnlockPanel), "_menuButton" },
			{ typeof(EndPanel), "_playAgainButton" }
		};

		private static bool _tapping;
		private static PopupBase _popup;
		private static int _popupSince;

		/// <summary>
		/// Called every frame after the player loop's step.
		/// </summary>
		public static void Step(int frame)
		{
			if (_tapping)
			{
				Input.SetMouseButton(0, false);
				_tapping = false;
			}
			if (frame % 30 != 29)
			{
				return;
			}
			var gameManager = UnityEngine.Object.FindObjectOfType<GameManager>();
			var session = gameManager != null ? gameManager.StageSession : null;
			if (session != null && session.State == SessionState.Completed)
			{
				// The outro: up to the gift, then a tap opens it.
				gameManager.RequestUpMove();
				Input.SetMouseButton(0, true);
				_tapping = true;
			}
			// A popup is read for two seconds before it is closed, as a player would.
			var popup = UnityEngine.Object.FindObjectsOfType<PopupBase>().FirstOrDefault(p => IsPressable(p.BackButton));
			if (popup != _popup)
			{
				_popup = popup;
				_popupSince = frame;
			}
			if (popup != null)
			{
				if (frame - _popupSince >= 60)
				{
					Press(popup.BackButton);
				}
				return;
			}
			var screenManager = UnityEngine.Object.FindObjectOfType<ScreenManager>();
			var screen = screenManager != null ? Placeholders.Get<ScreenBase>(screenManager, "_currentScreen") : null;
			if (screen != null && screen.PanelCanvas.interactable && NextButtons.TryGetValue(screen.GetType(), out var field)
			    && IsPressable(Placeholders.Get<Button>(screen, field)))
			{
				Press(Placeholders.Get<Button>(screen, field));
			}
		}

		/// <summary>
		/// A tap on the button; an exception in its handlers is logged, as the event system does.
		/// </summary>
		private static void Press(Button button)
		{
			try
			{
				button.onClick.Invoke();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		private static bool IsPressable(Button button)
		{
			return button != null && button.gameObject.activeInHierarchy && button.interactable;
		}
	}
}
