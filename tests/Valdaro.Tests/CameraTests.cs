using System.Collections.Generic;
using System.Linq;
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
	public class CameraTests
	{
		private static GameCamera GameCamera => Object.FindObjectOfType<GameCamera>();

		/// <summary>
		/// Runs frames and returns the shake rig's positions meanwhile.
		/// </summary>
		private static List<Vector3> RigDuring(Game game, float seconds)
		{
			var rig = Object.FindObjectOfType<CameraShake>().camTransform;
			var positions = new List<Vector3>();
			game.StepUntil(() =>
			{
				positions.Add(rig.localPosition);
				return false;
			}, seconds);
			return positions;
		}

		[Fact]
		public void TheCameraFollowsTheLiftZoomsWithItsSpeedAndPerObjectiveAndShakesOnCompletion()
		{
			using (var game = new Game())
			{
				// The same run every time: the player's play is not always a winning one.
				Random.InitState(1);
				var gameManager = Player.StartRun(game);
				var camera = GameCamera;
				var stage = gameManager.StageSession;
				var lift = stage.Lift;
				game.StepSeconds(3f);
				var (restY, restSize) = (camera.transform.localPosition.y, camera.Camera.orthographicSize);

				// Flying up: the camera rises with the lift and zooms out with the speed.
				gameManager.RequestUpMove();
				game.StepSeconds(1f);
				Assert.True(lift.Speed > 1f);
				Assert.True(camera.transform.localPosition.y > restY);
				Assert.True(camera.Camera.orthographicSize > restSize * 1.2f, camera.Camera.orthographicSize + " vs " + restSize);
				gameManager.ResetMove();

				// The completed objective shakes the rig, which comes back to rest.
				var first = stage.CurrentObjective;
				var rig = Object.FindObjectOfType<CameraShake>().camTransform;
				var rest = rig.localPosition;
				Assert.True(Player.PlayUntil(game, () => first.IsCompleted, 120f), "the objective isn't completed");
				var shaken = RigDuring(game, 2f);
				Assert.Contains(shaken, p => Vector3.Distance(p, rest) > 0.05f);
				Assert.Equal(rest, rig.localPosition);

				// The next objective, with more floors, is framed wider in proportion once the lift rests.
				var next = stage.CurrentObjective;
				Assert.True(game.StepUntil(() => next.IsActiveAndRunning && lift.IsDocked && Mathf.Abs(lift.Speed) < 0.01f, 20f));
				game.StepSeconds(3f);
				var ratio = next.Objective.NumberOfFloors / (float)first.Objective.NumberOfFloors;
				Assert.NotEqual(1f, ratio);
				Assert.Equal(restSize * ratio, camera.Camera.orthographicSize, 2);
			}
		}

		[Fact]
		public void GameOverShakesAndFramesTheMenuViewAndARevivePutsTheViewBack()
		{
			using (var game = new Game())
			{
				// The same run every time: the player's play is not always a winning one.
				Random.InitState(1);
				Player.WithStage(stage => stage.Objectives[0].MaxTime = 4, () =>
				{
					var gameManager = Player.StartRun(game, 100);
					var camera = GameCamera;
					var atGameOver = Vector2.zero;
					gameManager.GameOver += data => atGameOver = new Vector2(camera.Camera.orthographicSize, camera.transform.localPosition.y);
					Assert.True(game.StepUntil(() =>
					{
						gameManager.RequestUpMove();
						return gameManager.StageSession.State == SessionState.GameOver;
					}, 30f), "no game over");
					gameManager.ResetMove();
					Assert.True(atGameOver.y > Get<Vector3>(camera, "_startPosition").y);

					var rig = Object.FindObjectOfType<CameraShake>().camTransform;
					var rest = rig.localPosition;
					Assert.Contains(RigDuring(game, 2.5f), p => Vector3.Distance(p, rest) > 0.05f);
					Assert.Equal(rest, rig.localPosition);
					Assert.Equal(Get<float>(camera, "_cameraDefaultOrtoSize"), camera.Camera.orthographicSize, 3);
					Assert.Equal(Get<Vector3>(camera, "_startPosition").y, camera.transform.localPosition.y, 3);

					Assert.True(game.ScreenManager.IsShowingScreen<GameOverPanel>());
					game.Click(Get<Button>(Object.FindObjectOfType<GameOverPanel>(), "_coinTimeButton"));
					Assert.True(game.StepUntil(() => gameManager.StageSession.State == SessionState.Running, 10f), "no revive");
					Assert.Equal(atGameOver.x, camera.Camera.orthographicSize, 3);
					Assert.Equal(atGameOver.y, camera.transform.localPosition.y, 3);
				});
			}
		}

		[Fact]
		public void TheIntroCameraBlendsToTheGameViewAndGivesWayOnceTheFirstPassengerRides()
		{
			using (var game = new Game())
			{
				var player = new Pilot(game);
				Assert.True(game.StepUntil(() => Object.FindObjectOfType<TutorialManager>() != null, 10f));
				var started = false;
				Object.FindObjectOfType<TutorialManager>().TutorialStarted += () => started = true;
				player.Started();
				var camera = GameCamera;
				var intro = Get<Camera>(camera, "_introCamera");
				var perspective = intro.projectionMatrix;
				Assert.NotEqual(1f, perspective[3, 3]);
				Assert.True(game.StepUntil(() => started, 5f), "no tutorial start");
				Assert.False(game.ScreenManager.Canvas.enabled);

				// After the intro's wait, the canvas shows and the intro camera's projection blends over two seconds into
				// the game camera's orthographic view.
				game.StepSeconds(4.7f);
				Assert.True(game.ScreenManager.Canvas.enabled);
				game.StepSeconds(1f);
				var blending = intro.projectionMatrix;
				Assert.True(blending[3, 3] > perspective[3, 3] && blending[3, 3] < 1f, blending[3, 3].ToString());
				game.StepSeconds(1.2f);
				var ortho = intro.projectionMatrix;
				Assert.Equal(1f, ortho[3, 3]);
				Assert.Equal(1f / camera.Camera.orthographicSize, ortho[1, 1], 4);
				Assert.Equal(ortho[1, 1] * Screen.height / Screen.width, ortho[0, 0], 4);

				// The first passenger rides the lift: the intro rig goes and the game camera takes over.
				player.ClosePopupWhenShown();
				Assert.True(intro == null);
				Assert.True(camera.Camera.enabled);
			}
		}
	}
}
