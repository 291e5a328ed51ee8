using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valdaro.Animation;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.UI;
using Valdaro.Visuals;
using Xunit;
using static Valdaro.Host.Placeholders;

namespace Valdaro.Tests
{
	/// <summary>
	/// A player who means to finish the stage: steers, closes the record panel, and pays to play on after a game over.
	/// </summary>
	internal static class Finisher
	{
		public static bool PlayStage(Game game, GameManager gameManager, float maxSeconds = 300f)
		{
			return Player.PlayUntil(game, () =>
			{
				if (game.ScreenManager.IsShowingScreen<NewFloorRecordPanel>())
				{
					Get<Button>(Object.FindObjectOfType<NewFloorRecordPanel>(), "_cancelButton").onClick.Invoke();
				}
				var over = Object.FindObjectOfType<GameOverPanel>();
				if (over != null && game.ScreenManager.IsShowingScreen<GameOverPanel>() && over.PanelCanvas.interactable)
				{
					var revive = new[] { "_coinLivesButton", "_coinTimeButton" }.Select(b => Get<Button>(over, b)).FirstOrDefault(b => b.gameObject.activeInHierarchy);
					revive?.onClick.Invoke();
				}
				return gameManager.StageSession.IsCompleted;
			}, maxSeconds);
		}
	}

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
				// The same run every time: the player's play is not always a winning one.
				Random.InitState(1);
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
				Assert.Equal(lift.Passengers.Count(), Get<List<CapacitySlot>>(visual, "_capacitySlots").Count(s => s.IsTaken));
			}
		}
		[Fact]
		public void PassengerVisualsAnimateTheirStatesRunTheirPatienceClockAndExplodeOnDying()
		{
			using (var game = new Game())
			{
				// The same run every time: the player's play is not always a winning one.
				Random.InitState(1);
				var gameManager = Player.StartRun(game);
				var passengers = new List<IPassenger>();
				IPassenger dead = null;
				gameManager.PassengerSpawned += data =>
				{
					passengers.Add(data.Passenger);
					data.Passenger.Died += p => dead = dead ?? p;
				};
				// Per state seen: the animator's Running and Standing flags; the patience clocks of waiting passengers.
				var flags = new Dictionary<PassengerState, HashSet<(bool, bool)>>();
				var clocks = new Dictionary<IPassenger, List<float>>();
				System.Func<bool> sample = () =>
				{
					foreach (var passenger in passengers.Where(p => !p.Visual.IsDestroyed))
					{
						var visual = (PassengerVisual)passenger.Visual;
						var animator = Get<Animator>(visual, "_animator");
						if (!flags.TryGetValue(passenger.State, out var seen))
						{
							flags[passenger.State] = seen = new HashSet<(bool, bool)>();
						}
						seen.Add((animator.GetBool("Running"), animator.GetBool("Standing")));
						if (passenger.State == PassengerState.Waiting && dead == null)
						{
							(clocks.TryGetValue(passenger, out var fills) ? fills : clocks[passenger] = new List<float>()).Add(Get<Image>(visual, "_timeImage").fillAmount);
						}
					}
					return false;
				};
				Assert.True(Player.PlayUntil(game, () => sample() || flags.ContainsKey(PassengerState.ExitingLift), 60f), "no passenger delivered");
				Assert.Equal(new[] { (false, false) }, flags[PassengerState.Walking]);
				Assert.Contains((true, false), flags[PassengerState.Running]);
				Assert.Equal(new[] { (true, false) }, flags[PassengerState.ExitingLift]);

				// Left waiting, passengers stand, their clocks run down, and one dies: the dying trigger, the model hidden,
				// the explosion and its sound.
				Assert.True(game.StepUntil(() =>
				{
					sample();
					Player.ClosePopup();
					gameManager.RequestUpMove();
					return dead != null;
				}, 120f), "nobody died");
				Assert.Equal(new[] { (false, true) }, flags[PassengerState.Waiting]);
				var clock = clocks.Values.OrderByDescending(c => c.Count).First();
				Assert.True(clock.First() > clock.Last() && clock.Last() >= 0f, string.Join(",", clock));
				Assert.Equal(clock.OrderByDescending(f => f), clock);
				var deadVisual = (PassengerVisual)dead.Visual;
				var model = Get<PassengerVisualComponent>(deadVisual, "_currentVisual");
				Assert.Contains("Dying", Get<Animator>(deadVisual, "_animator").TriggersSet);
				Assert.False(model.gameObject.activeInHierarchy);
				Assert.Contains(deadVisual.GetComponentsInChildren<Transform>(true), t => t.name.StartsWith(model.DeathParticles.name));
				Assert.Contains(Object.FindObjectOfType<SoundManager>().GetComponentsInChildren<AudioSource>(), a => a.clip != null && a.clip.name.Contains("Explode"));
			}
		}
		[Fact]
		public void PlatformsShowTheirColourAndFloorAndTheStageItsBackgroundsAndRecordFloor()
		{
			using (var game = new Game())
			{
				// The same run every time: the player's play is not always a winning one.
				Random.InitState(1);
				var gameManager = Player.StartRun(game);
				var stage = gameManager.StageSession;
				game.StepSeconds(3f);
				foreach (var platform in stage.CurrentObjective.Platforms)
				{
					var visual = (PlatformVisual)platform.Visual;
					var tint = Get<Renderer>(visual, "_tintRenderer");
					var colour = platform.ColorProfile.BaseColor;
					Assert.Equal((colour.r, colour.g, colour.b), (tint.material.color.r, tint.material.color.g, tint.material.color.b));
					if (!platform.ColorProfile.IsNeutral)
					{
						// Faded in, on the unlit shader, the untinted floor hidden.
						Assert.Equal(1f, tint.material.color.a);
						Assert.Same(ContentManager.Shaders.FoxUnlit, tint.material.shader);
						Assert.True(tint.gameObject.activeInHierarchy);
						Assert.False(Get<Renderer>(visual, "_defaultRenderer").gameObject.activeSelf);
					}
					// The floor number on the right-hand side only.
					var number = Get<TextMeshPro>(visual, "_levelText");
					Assert.Equal(platform.FloorInTower.ToString(), number.text);
					Assert.Equal(!platform.IsLeftSide, number.gameObject.activeSelf);
					Props(platform);
				}

				// The backgrounds stack up from the view's bottom, each on top of the one before.
				var handler = Object.FindObjectOfType<StageVisualsHandler>();
				var backgrounds = Get<List<StageBackground>>(handler, "_backgrounds");
				Assert.Equal(stage.Stage.Visuals.FirstLayerBackgrounds.Count, backgrounds.Count);
				for (var i = 1; i < backgrounds.Count; i++)
				{
					Assert.Equal(backgrounds[i - 1].transform.position.y + backgrounds[i - 1].Renderer.bounds.size.y, backgrounds[i].transform.position.y, 3);
				}

				// A new record floor flashes the marker's effect; after a game over, the restarted objective shows the marker
				// under the record floor.
				var indicator = Get<GameObject>(handler, "_topFloorIndicator");
				var record = false;
				gameManager.NewHighestFloorAchieved += () => record = true;
				Assert.True(Player.PlayUntil(game, () => record, 60f), "no record floor");
				Assert.True(Get<ParticleSystem>(handler, "_topFloorFX").isPlaying);
				Assert.False(indicator.activeSelf);
				Assert.True(game.StepUntil(() =>
				{
					Player.ClosePopup();
					if (game.ScreenManager.IsShowingScreen<NewFloorRecordPanel>())
					{
						Get<Button>(Object.FindObjectOfType<NewFloorRecordPanel>(), "_cancelButton").onClick.Invoke();
					}
					gameManager.RequestUpMove();
					return game.ScreenManager.IsShowingScreen<GameOverPanel>();
				}, 150f), "no game over");
				gameManager.ResetMove();
				game.StepSeconds(2f);
				game.Click(Get<Button>(Object.FindObjectOfType<GameOverPanel>(), "_restartButton"));
				Assert.True(game.StepUntil(() => gameManager.StageSession.IsRunning, 20f), "no restart");
				var top = gameManager.StageSession.CurrentObjective.Platforms.First(p => p.FloorInTower == gameManager.UserStats.HighestFloor);
				Assert.True(indicator.activeSelf);
				Assert.Same(top.Transform, indicator.transform.parent);
				Assert.Equal(top.Transform.position.y - 0.5f, indicator.transform.position.y, 3);
			}
		}

		/// <summary>
		/// A floor's props: the shared container or its side's, and on a coloured floor the target's own; in each shown
		/// container its mandatory prop and one pick of its random group, a shelf showing its items the same way.
		/// </summary>
		private static void Props(IPlatform platform)
		{
			var props = Get<PlatformProps>(platform.Visual, "_props").transform;
			Assert.Same(Get<Transform>(platform.Visual, "_visualRoot"), props.parent);
			Assert.Equal(Vector3.zero, props.localPosition);
			var shown = props.Cast<Transform>().Where(c => c.gameObject.activeSelf).Select(c => c.name).ToList();
			var side = Assert.Single(shown.Where(c => c != "DecoOnlyTarget"));
			Assert.Contains(side, new[] { "DecoLeftAndRight", platform.IsLeftSide ? "DecoOnlyLeft" : "DecoOnlyRight" });
			if (!platform.ColorProfile.IsNeutral)
			{
				Assert.Contains("DecoOnlyTarget", shown);
			}
			void Picked(Transform container)
			{
				Assert.True(container.Find("Mandatory").gameObject.activeSelf);
				var pick = Assert.Single(container.Find("Random").Cast<Transform>(), t => t.gameObject.activeSelf);
				if (pick.name == "Shelf")
				{
					Picked(pick.Find("Items"));
				}
			}
			foreach (var container in shown)
			{
				Picked(props.Find(container));
			}
		}
		[Fact]
		public void SoundPlaysTheMenuAndStageMusicStopsItWhilePausedAndPlaysTheGameOverStinger()
		{
			using (var game = new Game())
			{
				// The same run every time: the player's play is not always a winning one.
				Random.InitState(1);
				Player.WithStage(stage => stage.Objectives[0].MaxTime = 12, () =>
				{
					var gameManager = Player.StartRun(game);
					var sound = Object.FindObjectOfType<SoundManager>();
					var music = Get<AudioSource>(sound, "_musicSource");
					var mixer = Get<UnityEngine.Audio.AudioMixer>(sound, "_mixer");
					mixer.GetFloat("SfxVolume", out var sfx);

					// Paused: the music stops and the effects fade out.
					game.Click(Get<Button>(Object.FindObjectOfType<HUDPanel>(), "_pauseButton"));
					Assert.True(game.ScreenManager.IsShowingScreen<PausePanel>());
					game.StepSeconds(1.2f);
					Assert.False(music.isPlaying);
					mixer.GetFloat("SfxVolume", out var paused);
					Assert.Equal(-80f, paused, 2);

					// Quit to the menu, whose theme plays once its lifts are in; Play starts a stage track.
					game.Click(Get<Button>(Object.FindObjectOfType<PausePanel>(), "_menuButton"));
					game.Click(Object.FindObjectOfType<GenericPopup>().BackButton);
					Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<SelectionPanel>() && music.isPlaying, 10f), "no menu music");
					Assert.Equal("MainMenuTheme", music.clip.name);
					game.Click(Get<Button>(Object.FindObjectOfType<SelectionPanel>(), "_startGameButton"));
					Assert.True(game.StepUntil(() => gameManager.StageSession != null && gameManager.StageSession.IsRunning && music.isPlaying && music.clip.name != "MainMenuTheme", 20f), "no stage music");
					var track = music.clip.name;
					Assert.Contains(track, new[] { "InGameTwo", "InGameThree" });
					mixer.GetFloat("SfxVolume", out var running);
					Assert.Equal(sfx, running, 2);

					// Game over: the music gives way to the stinger.
					Assert.True(game.StepUntil(() =>
					{
						gameManager.RequestUpMove();
						return gameManager.StageSession.State == SessionState.GameOver;
					}, 30f), "no game over");
					gameManager.ResetMove();
					Assert.False(music.isPlaying);
					Assert.Equal("GameOver", Get<AudioSource>(sound, "_stingerSource").clip.name);
				});
			}
		}
		[Fact]
		public void TheStageEndCheersFramesTheOutroAndSendsTheGiftCoinsAlongATrail()
		{
			using (var game = new Game())
			{
				Random.InitState(3);
				var gameManager = Player.StartRun(game, 1000);
				var stage = gameManager.StageSession;
				Assert.True(Finisher.PlayStage(game, gameManager), "the stage isn't completed");

				// The crowd at the top: each celebrating passenger in its colour, cheering at its own pace.
				var section = Object.FindObjectOfType<EndSection>();
				Assert.NotNull(section);
				game.StepSeconds(2.1f);
				foreach (var cheering in section.GetComponentsInChildren<CelebrationPassenger>())
				{
					var visual = cheering.GetComponentInChildren<PassengerVisual>();
					var model = Get<PassengerVisualComponent>(visual, "_currentVisual");
					var colour = ContentManager.Passengers.PassengerColors.First(c => c.Id == cheering.Color).BaseColor;
					Assert.Equal(colour, model.TintRenderers[0].material.color);
					Assert.Contains("Celebrate", model.Animator.TriggersSet);
					Assert.InRange(model.Animator.speed, 0.9f, 1.1f);
					Assert.Contains(model.Animator.GetInteger("celebrationAnimID"), model.AnimationSettings.CelebrationClips);
				}
				var mixer = Get<UnityEngine.Audio.AudioMixer>(section, "_mixer");
				Assert.True(mixer.GetFloat("EndSectionSfxVolume", out var volume));
				Assert.InRange(volume, -80f, 0f);

				// The outro: the camera follows the lift up to the gift; the collected gift's coins fly to the tally.
				var camera = Object.FindObjectOfType<GameCamera>();
				var pilot = new Pilot(game);
				pilot.Started();
				var heights = new List<float>();
				var collected = false;
				var giftItem = Object.FindObjectOfType<GiftItem>();
				giftItem.Collected += g => collected = true;
				gameManager.SessionUpdate += (session, delta) =>
				{
					if (!collected)
					{
						heights.Add(camera.transform.localPosition.y);
					}
				};
				var gift = pilot.OpenGift();
				Assert.True(heights.Last() > heights.First() + 1f);
				Assert.Equal(heights.OrderBy(h => h), heights);
				// Once collected, the camera settles on the gift's framing.
				Assert.Equal(gift.CameraEndPosition.position.y, camera.transform.position.y, 2);
				var trails = new List<Vector3>();
				var tally = TrailManager.GetCoinTarget();
				game.Click(Get<Button>(Object.FindObjectOfType<HUDPanel>(), "_claimGiftButton"));
				game.StepUntil(() =>
				{
					var trail = Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name.StartsWith("CoinTrail"));
					if (trail != null)
					{
						trails.Add(trail.position);
					}
					return false;
				}, 1.5f);
				Assert.True(trails.Count > 5, "no coin trail");
				Assert.True(Vector3.Distance(trails.Last(), tally.position) < Vector3.Distance(trails.First(), tally.position));
				Assert.Null(Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name.StartsWith("CoinTrail")));
				game.StepSeconds(1.6f);
				mixer.GetFloat("EndSectionSfxVolume", out volume);
				Assert.Equal(-80f, volume, 2);
			}
		}
		[Fact]
		public void TheAnimatorsStateBehavioursSetTheirParametersAndPlayTheirClips()
		{
			using (var game = new Game())
			{
				var gameManager = Player.StartRun(game);
				IPassenger passenger = null;
				gameManager.PassengerSpawned += data => passenger = passenger ?? data.Passenger;
				Assert.True(game.StepUntil(() => passenger != null, 20f), "no passenger");
				var model = Get<PassengerVisualComponent>(passenger.Visual, "_currentVisual");
				var animator = model.Animator;

				// The passenger's controller enters its idle machine, a random start state and a state with a sound.
				ScriptableObject.CreateInstance<Valdaro.Animation.RandomIdleState>().OnStateMachineEnter(animator, 0);
				Assert.Contains(animator.GetInteger("idleAnimID"), model.AnimationSettings.IdleClips);
				var randomIdle = ScriptableObject.CreateInstance<Valdaro.Animation.RandomAnimationBehavior>();
				randomIdle.m_stateIDArray = new[] { 7, 8 };
				randomIdle.OnStateMachineEnter(animator, 0);
				Assert.Contains(animator.GetInteger("idleAnimID"), randomIdle.m_stateIDArray);
				var start = ScriptableObject.CreateInstance<Valdaro.Animation.RandomStart>();
				start.Min = 0.25f;
				start.OnStateEnter(animator, default, 0);
				Assert.InRange(animator.GetFloat("Random"), 0.25f, 1f);

				var sound = ScriptableObject.CreateInstance<PlayAudioClipOnStateEnter>();
				Set(sound, "_clipName", "Explode2");
				Set(sound, "_pitch", 1.5f);
				sound.OnStateEnter(animator, default, 0);
				var source = model.GetComponent<AudioSource>();
				Assert.Equal("Explode2", source.clip.name);
				Assert.Equal(1.5f, source.pitch);
			}
		}
		[Fact]
		public void TheCapsuleLiftShowsWhichWayItMovesAndItsStatesPassParametersToItsPilot()
		{
			using (var game = new Game())
			{
				// A player who skipped the tutorial has its gift, the capsule lift.
				var gameManager = Player.Play(game, game.ToSelection());
				var capsule = Assert.IsType<CapsuleSpecialEffects>(((LiftVisual)gameManager.StageSession.Lift.Visual).LiftSpecialEffects);
				var animator = capsule.Animator;
				var moves = new List<(bool, bool)>();
				foreach (var move in new System.Action[] { gameManager.RequestUpMove, gameManager.RequestDownMove })
				{
					move();
					game.StepSeconds(0.5f);
					moves.Add((animator.GetBool("IsGoingUp"), animator.GetBool("IsGoingDown")));
				}
				Assert.Equal(new[] { (true, false), (false, true) }, moves);
				gameManager.ResetMove();
				Assert.True(game.StepUntil(() => !animator.GetBool("IsGoingUp") && !animator.GetBool("IsGoingDown"), 5f), "still moving");

				// A state of the capsule's controller passes its values to the pilot's animator, on entering and on leaving.
				var pilot = animator.GetComponentsInChildren<Animator>(true).Single(a => a != animator);
				var state = ScriptableObject.CreateInstance<SetParameter>();
				var enter = new ParameterUse { UseInEnter = true };
				var exit = new ParameterUse { UseInExit = true };
				state.Bools = new List<ParameterTypeBool> { new ParameterTypeBool { Name = "Seated", Value = true, Use = enter } };
				state.Ints = new List<ParameterTypeInt> { new ParameterTypeInt { Name = "celebrationAnimID", Value = 3, Use = exit } };
				state.Floats = new List<ParameterTypeFloat> { new ParameterTypeFloat { Name = "Speed", Value = 0.5f, Use = enter } };
				state.Triggers = new List<ParameterTypeTrigger> { new ParameterTypeTrigger { Name = "Wave", Use = exit } };
				state.OnStateEnter(animator, default, 0);
				Assert.Equal((true, 0.5f, 0), (pilot.GetBool("Seated"), pilot.GetFloat("Speed"), pilot.GetInteger("celebrationAnimID")));
				Assert.Empty(pilot.TriggersSet);
				state.OnStateExit(animator, default, 0);
				Assert.Equal(3, pilot.GetInteger("celebrationAnimID"));
				Assert.Equal(new[] { "Wave" }, pilot.TriggersSet);
				Assert.False(animator.GetBool("Seated"));
			}
		}

		[Fact]
		public void TheBackgroundsCartTrainAndLampMoveAndLoop()
		{
			using (var game = new Game())
			{
				Random.InitState(1);
				Player.StartRun(game);
				var cart = Object.FindObjectOfType<Env_04_MovingCar>();
				var train = Object.FindObjectOfType<Env_03_FastMovingTrain>();
				var lamp = Object.FindObjectOfType<Env_05_MovingLights>();
				var lanes = Enumerable.Range(0, 4).Select(k => k * 3.29f - 0.47f).ToArray();
				var carts = new List<Vector3>();
				var trains = new List<Vector3>();
				var tilts = new List<float>();
				game.StepUntil(() =>
				{
					carts.Add(cart.transform.position);
					trains.Add(train.transform.position);
					var z = lamp.transform.rotation.eulerAngles.z;
					tilts.Add(z > 180f ? z - 360f : z);
					return false;
				}, 12f);

				// The cart climbs a lane to the right, then starts again from a lane's start.
				var starts = carts.Where((p, i) => i > 0 && p.x < carts[i - 1].x).ToList();
				Assert.NotEmpty(starts);
				Assert.All(starts, p => Assert.Equal(2.67f * cart.direction, p.x, 3));
				Assert.All(starts, p => Assert.Contains(lanes, y => Mathf.Abs(y - p.y) < 0.001f));
				Assert.True(carts[1].x > carts[0].x && carts[1].y > carts[0].y);
				// The train crosses the view to the right and comes round again.
				Assert.True(trains[1].x > trains[0].x);
				Assert.Contains(trains, p => p.x > 10f);
				Assert.True(trains.Where((p, i) => i > 0 && p.x < trains[i - 1].x).Any(), "the train doesn't come round");
				// The lamp sways both ways around its rest.
				Assert.True(tilts.Max() > 0f && tilts.Min() < 0f, tilts.Min() + " " + tilts.Max());
			}
		}
		[Fact]
		public void TheRewindOverlayPlaysWhileAnObjectiveIsSkipped()
		{
			using (var game = new Game())
			{
				// Skips are offered on a stage the player has finished once.
				Random.InitState(3);
				Assert.True(Finisher.PlayStage(game, Player.StartRun(game, 1000)), "the stage isn't completed");
				game.Restart();
				game.Click(Get<Button>(game.ToSelection(), "_startGameButton"));
				var hud = Object.FindObjectOfType<HUDPanel>();
				var skip = Get<Button>(hud, "_skipObjectiveButton");
				Assert.True(game.StepUntil(() => skip.gameObject.activeInHierarchy && skip.interactable, 10f), "no skip offer");
				var rewind = Get<RewindController>(hud, "_rewindController");
				var canvas = Get<CanvasGroup>(hud, "_rewindCanvas");
				Assert.False(rewind.enabled);
				var objective = GameManager.Instance.StageSession.CurrentObjective;

				game.Click(skip);
				var frames = new List<(Sprite, Sprite)>();
				var images = (Get<Image>(rewind, "_sprite"), Get<Image>(rewind, "_offsetSprite"));
				game.StepUntil(() =>
				{
					if (rewind.enabled)
					{
						frames.Add((images.Item1.sprite, images.Item2.sprite));
					}
					return canvas.alpha >= 1f;
				}, 1f);
				Assert.True(rewind.enabled);
				// Both layers run through the frames, out of step with each other.
				Assert.True(frames.Select(f => f.Item1).Distinct().Count() > 1);
				Assert.Contains(frames, f => f.Item1 != f.Item2);
				Assert.Contains(Object.FindObjectOfType<SoundManager>().GetComponentsInChildren<AudioSource>(), a => a.clip != null && a.clip.name == "Rewind");
				// On a device drawing 60 frames a second, the layers keep their own 30 and 36.
				var frameTime = PlayerLoop.FrameTime;
				PlayerLoop.FrameTime = 1f / 60f;
				try
				{
					var changes = new int[2];
					for (var i = 0; i < 30; i++)
					{
						var shown = (images.Item1.sprite, images.Item2.sprite);
						PlayerLoop.Step();
						changes[0] += images.Item1.sprite != shown.Item1 ? 1 : 0;
						changes[1] += images.Item2.sprite != shown.Item2 ? 1 : 0;
					}
					Assert.True(rewind.enabled);
					Assert.InRange(changes[0], 14, 16);
					Assert.InRange(changes[1], 17, 19);
				}
				finally
				{
					PlayerLoop.FrameTime = frameTime;
				}

				// The next objective in: the overlay fades and stops.
				Assert.True(game.StepUntil(() => GameManager.Instance.StageSession.CurrentObjective != objective && !rewind.enabled, 10f), "the overlay stays");
				Assert.Equal(0f, canvas.alpha);
			}
		}
	}
}
