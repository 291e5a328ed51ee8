using System.Collections.Generic;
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
			var errors = new List<string>();
			Application.LogCallback log = (condition, stackTrace, type) =>
			{
				if (type == LogType.Exception || type == LogType.Error)
				{
					errors.Add(condition + "\n" + stackTrace);
				}
			};
			Application.logMessageReceived += log;
			try
			{
				using (var game = new Game())
				{
					Assert.True(game.StepUntil(() => game.ScreenManager != null && game.ScreenManager.IsShowingScreen<HUDPanel>(), 20f), "no HUD");
					game.StepSeconds(2f);
					Assert.Empty(errors);
				}
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
		}
	}
}
