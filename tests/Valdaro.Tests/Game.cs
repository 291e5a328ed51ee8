using System;
using System.Collections.Generic;
using System.IO;
using Fox;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Valdaro.Host;
using Valdaro.UI;

namespace Valdaro.Tests
{
	/// <summary>
	/// Starts the game as the player does, from a fresh engine and an empty save folder, and drives its frames.
	/// </summary>
	public sealed class Game : IDisposable
	{
		public Game(bool withBot = false)
		{
			PlayerLoop.Reset();
			NPBinding.Reset();
			DataPath = Path.Combine(Path.GetTempPath(), "valdaro-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataPath);
			Application.SetPersistentDataPath(DataPath);
			Scenes.WithBot = withBot;
			Scenes.RegisterAll();
			Application.logMessageReceived += CollectError;
			SceneManager.LoadScene("MFLogo");
		}

		public string DataPath { get; }

		/// <summary>
		/// The errors and exceptions the game has logged since it started.
		/// </summary>
		public List<string> Errors { get; } = new List<string>();

		private void CollectError(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception || type == LogType.Error)
			{
				Errors.Add(condition + "\n" + stackTrace);
			}
		}

		public ValdaroScreenManager ScreenManager => UnityEngine.Object.FindObjectOfType<ValdaroScreenManager>();

		/// <summary>
		/// Runs frames until the condition holds; false if it still doesn't after the given game seconds.
		/// </summary>
		public bool StepUntil(Func<bool> condition, float maxSeconds = 30f)
		{
			var frames = (int)(maxSeconds / PlayerLoop.FrameTime);
			for (var i = 0; i < frames; i++)
			{
				if (condition())
				{
					return true;
				}
				PlayerLoop.Step();
			}
			return condition();
		}

		/// <summary>
		/// Closes the game and starts it again on the same save folder, as a player reopening the app.
		/// </summary>
		public void Restart()
		{
			PlayerLoop.Reset();
			Application.SetPersistentDataPath(DataPath);
			Scenes.RegisterAll();
			SceneManager.LoadScene("MFLogo");
		}

		/// <summary>
		/// Reaches the selection panel with its lifts in; a new player skips the tutorial with the debug build's start
		/// gesture (three touches while the start overlay tints).
		/// </summary>
		public SelectionPanel ToSelection()
		{
			Input.SetTouches(new Touch(), new Touch(), new Touch());
			var shown = StepUntil(() => ScreenManager != null && ScreenManager.IsShowingScreen<SelectionPanel>(), 20f);
			Input.SetTouches();
			if (!shown)
			{
				throw new TimeoutException("no selection panel");
			}
			StepSeconds(2f);
			return UnityEngine.Object.FindObjectOfType<SelectionPanel>();
		}

		/// <summary>
		/// Sets the scenes' components of type T up (as the designer did in the inspector) before they wake.
		/// </summary>
		public void Setup<T>(Action<T> setup) where T : Component
		{
			Scenes.Configure += root =>
			{
				foreach (var component in root.GetComponentsInChildren<T>(true))
				{
					setup(component);
				}
			};
		}

		/// <summary>
		/// Drags the lift carousel with the mouse by the given pixels (right shows the lifts on the left) and lets it settle.
		/// </summary>
		public void SwipeLifts(float pixels)
		{
			var position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			Input.SetMousePosition(position);
			Input.SetMouseButton(0, true);
			PlayerLoop.Step();
			for (var i = 0; i < 10; i++)
			{
				position.x += pixels / 10f;
				Input.SetMousePosition(position);
				PlayerLoop.Step();
			}
			Input.SetMouseButton(0, false);
			StepSeconds(2f);
		}

		public void StepSeconds(float seconds)
		{
			var frames = (int)Math.Round(seconds / PlayerLoop.FrameTime);
			for (var i = 0; i < frames; i++)
			{
				PlayerLoop.Step();
			}
		}

		/// <summary>
		/// Taps the button as a player would, then lets a frame run.
		/// </summary>
		public void Click(Button button)
		{
			button.onClick.Invoke();
			PlayerLoop.Step();
		}

		public void Dispose()
		{
			PlayerLoop.Reset();
			Application.logMessageReceived -= CollectError;
			Scenes.WithBot = false;
			Scenes.Configure = null;
			try
			{
				Directory.Delete(DataPath, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
