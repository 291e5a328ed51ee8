/*
 * Starts a new game, waits up to twenty seconds for the HUD screen, then checks that no errors
 * were logged.
 */
using UnityEngine;
using Valdaro.UI;
using Xunit;

namespace Valdaro.Tests
{
	public class StartTests
	{
		[Fact]
		public void FreshPlayerReachesTheTutorialHud()
		{
			using (var game = new Game())
			{
				// ScreenManager is checked for null first because the condition is polled from the
				// very first step.
				Assert.True(game.StepUntil(() => game.ScreenManager != null && game.ScreenManager.IsShowingScreen<HUDPanel>(), 20f), "no HUD");
				// Running two more seconds lets errors raised just after the HUD appears be caught
				// by the check.
				game.StepSeconds(2f);
				Assert.Empty(game.Errors);
			}
		}
	}
}
