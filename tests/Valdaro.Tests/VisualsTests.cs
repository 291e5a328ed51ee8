using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.UI;
using Valdaro.Visuals;
using Xunit;
using static Valdaro.Host.Placeholders;

namespace Valdaro.Tests
{
	public class VisualsTests
	{
		private static bool Playing(Component owner, string field)
		{
			return Get<List<ParticleSystem>>(owner, field).All(p => p.isPlaying);
		}

		[Fact]
		public void TheLiftFiresItsThrustersFillsItsSlotsAndShowsTheArriversScore()
		{
			using (var game = new Game())
			{
				var gameManager = Player.StartRun(game);
				var lift = gameManager.StageSession.Lift;
				var visual = (LiftVisual)lift.Visual;
				var animator = Get<Animator>(visual, "_animator");
				var audio = Get<AudioSource>(visual, "_audioSource");
				Assert.True(Playing(visual, "_idleThrusters"));

				gameManager.RequestUpMove();
				game.StepSeconds(0.3f);
				Assert.True(Playing(visual, "_upwardThrusters"));
				Assert.False(Playing(visual, "_idleThrusters"));
				Assert.False(animator.GetBool("Open"));
				Assert.Equal("ThrustUp", audio.clip.name);

				// While riders are aboard, a capacity slot is taken for each and each sits in a seat.
				var slotsPerRiders = new List<(int, int, int)>();
				PassengerSavedData saved = null;
				string label = null;
				Color labelColor = default;
				gameManager.PassengersSaved += data =>
				{
					saved = data;
					var score = Get<TextMeshProUGUI>(visual, "_arriversScoreLabel");
					label = score.text;
					labelColor = score.color;
				};
				Assert.True(Player.PlayUntil(game, () =>
				{
					var riders = lift.Passengers.ToArray();
					if (riders.Length > 0)
					{
						var slots = Get<List<CapacitySlot>>(visual, "_capacitySlots").Count(s => s.IsTaken);
						var seated = riders.Count(p => Get<System.Collections.IDictionary>(visual, "_seatMap").Contains(p));
						slotsPerRiders.Add((riders.Length, slots, seated));
					}
					return saved != null;
				}, 60f), "no passengers delivered");
				Assert.NotEmpty(slotsPerRiders);
				Assert.All(slotsPerRiders, s => Assert.Equal(s.Item1, s.Item2));
				Assert.All(slotsPerRiders, s => Assert.Equal(s.Item1, s.Item3));

				// Docked: the idle thrusters again, doors open, the arrival sound, and the arrivers' score in its colour.
				Assert.True(lift.IsDocked);
				Assert.True(Playing(visual, "_idleThrusters"));
				Assert.False(Playing(visual, "_upwardThrusters"));
				Assert.True(animator.GetBool("Open"));
				Assert.Equal("Arrive", audio.clip.name);
				Assert.Equal("+" + saved.Score, label);
				var perfect = saved.CorrectArriverCount == lift.Capacity;
				var expected = perfect ? gameManager.StageSession.LiftConstants.PerfectUnloadTextColor : gameManager.StageSession.LiftConstants.DefaultUnloadTextColor;
				Assert.Equal((expected.r, expected.g, expected.b), (labelColor.r, labelColor.g, labelColor.b));
				Assert.Equal(0, Get<List<CapacitySlot>>(visual, "_capacitySlots").Count(s => s.IsTaken));
			}
		}
	}
}
