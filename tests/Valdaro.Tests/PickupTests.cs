using System;
using System.Linq;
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
	public class PickupTests
	{
		private static PickupItem Item => UnityEngine.Object.FindObjectsOfType<PickupItem>().FirstOrDefault(p => p.Pickup != null);

		/// <summary>
		/// Waits until a pickup floats on screen, the player playing on (or leaving the lift alone); the first of its kind
		/// is explained in a popup that pauses the game until the player closes it.
		/// </summary>
		private static PickupItem AwaitPickup(Game game, GameManager gameManager, bool play, Func<bool> done = null)
		{
			gameManager.ResetMove();
			var explained = false;
			gameManager.NewPickupSpawned += pickup => explained = true;
			Func<bool> spawned = () => Item != null || (done != null && done());
			Assert.True(play ? Player.PlayUntil(game, spawned, 90f) : game.StepUntil(spawned, 60f), "no pickup");
			gameManager.ResetMove();
			var item = Item;
			if (explained)
			{
				Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingAnyPopup(), 2f), "no pickup popup");
				Assert.False(gameManager.StageSession.IsRunning);
				Player.ClosePopup();
				Assert.True(game.StepUntil(() => gameManager.StageSession.IsRunning, 5f), "the game stays paused");
			}
			Assert.True(item == null || gameManager.UserStats.HasSeenPickup(item.Pickup));
			return item;
		}

		/// <summary>
		/// Plays until a pickup shows, then flies the lift into it (the next one if it expires first); calls back each frame
		/// before the one it is collected in.
		/// </summary>
		private static IPickup Collect(Game game, GameManager gameManager, Action before = null)
		{
			IPickup collected = null;
			gameManager.PickupConfirmed += (pickup, data) => collected = pickup;
			for (var attempt = 0; attempt < 3 && collected == null; attempt++)
			{
				var item = AwaitPickup(game, gameManager, true, () =>
				{
					before?.Invoke();
					return collected != null;
				});
				game.StepUntil(() =>
				{
					if (collected != null || item == null)
					{
						return true;
					}
					before?.Invoke();
					if (item.YPosition > gameManager.StageSession.Lift.Bounds.center.y)
					{
						gameManager.RequestUpMove();
					}
					else
					{
						gameManager.RequestDownMove();
					}
					return false;
				}, 15f);
				gameManager.ResetMove();
			}
			Assert.True(collected != null, "the lift doesn't collect a pickup");
			Assert.True(game.StepUntil(() => Item == null, 0.1f), "the collected pickup stays");
			return collected;
		}

		private static void WithOnly(string pickup, Action<Game, GameManager> test, Action<Stage> change = null)
		{
			using (var game = new Game())
			{
				Player.WithStage(stage =>
				{
					stage.AvailablePickups = new[] { pickup };
					Placeholders.Set(stage, "_maxSimultaneousPickups", 1);
					change?.Invoke(stage);
				}, () =>
				{
					// The same run every time: a pickup may drift into the idle lift, or come in a later objective.
					UnityEngine.Random.InitState(1);
					test(game, Player.StartRun(game));
				});
			}
		}

		[Fact]
		public void EachPickupTouchedByTheLiftHasItsEffect()
		{
			WithOnly("Coins", (game, gameManager) =>
			{
				var coins = UnityEngine.Object.FindObjectOfType<CoinManager>();
				var balance = coins.CurrentBalance;
				var pickup = Collect(game, gameManager);
				// The coins fly to the HUD's tally first.
				game.StepSeconds(1f);
				Assert.Equal(balance + pickup.Coins, coins.CurrentBalance);
			});

			WithOnly("Life", (game, gameManager) =>
			{
				// Life pickups come only once a life is lost: here after a revive by ad gave one back.
				gameManager.RequestUpMove();
				Assert.True(game.StepUntil(() =>
				{
					Player.ClosePopup();
					return game.ScreenManager.IsShowingScreen<GameOverPanel>();
				}, 120f), "no game over");
				game.StepSeconds(2f);
				game.Click(Placeholders.Get<Button>(UnityEngine.Object.FindObjectOfType<GameOverPanel>(), "_adLivesButton"));
				Assert.True(game.StepUntil(() => gameManager.StageSession.IsRunning, 10f), "no revive");
				var lives = 0;
				var pickup = Collect(game, gameManager, () => lives = gameManager.StageSession.CurrentObjective.RemainingLives);
				Assert.Equal(lives + pickup.Lives, gameManager.StageSession.CurrentObjective.RemainingLives);
			});

			WithOnly("Time", (game, gameManager) =>
			{
				var session = gameManager.StageSession;
				var remaining = 0f;
				var pickup = Collect(game, gameManager, () => remaining = session.RemainingTimeInSeconds);
				game.StepSeconds(1f);
				Assert.InRange(session.RemainingTimeInSeconds, remaining + pickup.ExtraSeconds - 1.2f, remaining + pickup.ExtraSeconds);
			}, stage => stage.Objectives[0].MaxTime = 60);

			WithOnly("Fuel", (game, gameManager) =>
			{
				var session = gameManager.StageSession;
				var thrust = 0f;
				var pickup = Collect(game, gameManager, () => thrust = session.RemainingThrust);
				var added = pickup.ThrustSeconds / (float)session.Stage.ThrustAllowance * 100f;
				Assert.InRange(session.RemainingThrust, thrust + added - 0.2f, thrust + added);
			});

			foreach (var id in new[] { "SpeedUp", "SlowDown" })
			{
				WithOnly(id, (game, gameManager) =>
				{
					var session = gameManager.StageSession;
					var speed = 0f;
					var pickup = Collect(game, gameManager, () => speed = session.Lift.TotalSpeed);
					var multiplier = 1f + pickup.SpeedChangePercentage / 100f;
					Assert.Equal(multiplier, session.SpeedChangesMultiplier, 3);
					Assert.Equal(speed * multiplier, session.Lift.TotalSpeed, 3);
					// Above the lift the snail or the lightning fades in; the speed particles play in the slower or faster colour.
					var visual = (Visuals.LiftVisual)session.Lift.Visual;
					var icons = Placeholders.Get<Visuals.LiftAttributeController.Attribute[]>(Placeholders.Get<Visuals.LiftAttributeController>(visual, "_liftAttributes"), "_attributes");
					var particles = Placeholders.Get<System.Collections.Generic.List<ParticleSystem>>(visual, "_speedChangeParticles");
					game.StepSeconds(0.5f);
					var icon = Assert.Single(icons, a => a.Image.gameObject.activeSelf);
					Assert.Equal(multiplier < 1f ? "Snail" : "Lightning", icon.Id);
					Assert.Equal(1f, icon.Image.color.a);
					Assert.All(particles, p => Assert.True(p.isPlaying));
					Assert.Equal(Placeholders.Get<Color>(visual, multiplier < 1f ? "_decreasedSpeedColor" : "_increasedSpeedColor"), particles[0].main.startColor);
					// It lasts its duration, then the lift has its own speed again, and the icon and particles go.
					game.StepSeconds(pickup.SpeedChangeDuration - 1.5f);
					Assert.Equal(multiplier, session.SpeedChangesMultiplier, 3);
					game.StepSeconds(2f);
					Assert.Equal(speed, session.Lift.TotalSpeed, 3);
					Assert.DoesNotContain(icons, a => a.Image.gameObject.activeSelf);
					Assert.DoesNotContain(particles, p => p.isPlaying);
				});
			}

			WithOnly("ColorSwap", (game, gameManager) =>
			{
				IObjectiveSession objective = null;
				int[] counts = null;
				Collect(game, gameManager, () =>
				{
					objective = gameManager.StageSession.CurrentObjective;
					counts = objective.Requirements.Select(r => r.PlatformsGenerated).ToArray();
				});
				// The platforms fade to neutral, then the colours are dealt again, every required colour on a platform.
				Assert.All(objective.Platforms, p => Assert.True(p.ColorProfile.IsNeutral));
				Assert.True(game.StepUntil(() => objective.Platforms.Any(p => !p.ColorProfile.IsNeutral), 2f), "no colours dealt again");
				foreach (var requirement in objective.Requirements)
				{
					Assert.Contains(objective.Platforms, p => p.ColorProfile.Id == requirement.PassengerColorId);
				}
				// The stage's first objective is static: it keeps the content's platform counts for its next play.
				Assert.Equal(ObjectiveRequirementMode.Static, objective.Objective.GenerationMode);
				Assert.Equal(counts, objective.Requirements.Select(r => r.PlatformsGenerated));
			});
		}

		[Fact]
		public void APickupLeftAloneExpires()
		{
			WithOnly("Coins", (game, gameManager) =>
			{
				var coins = UnityEngine.Object.FindObjectOfType<CoinManager>();
				var balance = coins.CurrentBalance;
				var item = AwaitPickup(game, gameManager, false);
				var expired = false;
				item.PickupExpired += pickup => expired = true;
				var session = gameManager.StageSession;
				var expiresAt = session.ElapsedTime + item.RemainingTime;

				Assert.True(game.StepUntil(() => expired, item.Pickup.ExpiryInSeconds + 1f), "the pickup doesn't expire");
				Assert.InRange(session.ElapsedTime, expiresAt - 1f, expiresAt + 0.1f);
				game.StepSeconds(0.5f);
				Assert.True(item == null, "the expired pickup stays");
				Assert.Equal(balance, coins.CurrentBalance);
			});
		}

		[Fact]
		public void APickupAwayFromTheLoadedLiftIsLeftAlone()
		{
			WithOnly("Time", (game, gameManager) =>
			{
				// A rider boards in a model that an earlier rider gave back to the pool, and another rider boards after it.
				var lift = gameManager.StageSession.Lift;
				Assert.True(Player.PlayUntil(game, () => lift.IsDocked && lift.Passengers.Count >= 2 && lift.Passengers.All(p => !p.IsLoading)
					&& Placeholders.Get<PassengerVisualComponent>(lift.Passengers[0].Visual, "_currentVisual").HasBeenResumed, 300f), "no two riders");
				// The player waits at the floor; the next pickup spawns away from the lift, out of reach of it and its riders.
				IPickup collected = null;
				gameManager.PickupConfirmed += (pickup, data) => collected = pickup;
				var item = AwaitPickup(game, gameManager, false, () => collected != null);
				Assert.Null(collected);
				var expired = false;
				item.PickupExpired += pickup => expired = true;

				Assert.True(game.StepUntil(() => expired || collected != null, item.RemainingTime + 1f), "the pickup stays");
				Assert.Null(collected);
			}, stage =>
			{
				stage.Objectives[0].MaxTime = 600;
				stage.Objectives[0].MaximumDeathCount = 100;
			});
		}
	}
}
