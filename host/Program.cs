using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Valdaro.Host
{
	/// <summary>
	/// The start: does the engine's part that a Unity player would do (builds the scenes in code and runs the player loop).
	/// Options: --seconds N (game time to run, default 60), --bot (the game plays itself), --data DIR (save folder),
	/// --release (a release build instead of a debug one).
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			var seconds = 60f;
			for (var i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--seconds" when i + 1 < args.Length:
						seconds = float.Parse(args[++i], CultureInfo.InvariantCulture);
						break;
					case "--bot":
						Scenes.WithBot = true;
						break;
					case "--data" when i + 1 < args.Length:
						Application.SetPersistentDataPath(args[++i]);
						break;
					case "--release":
						Debug.SetDebugBuild(false);
						break;
					default:
						Console.Error.WriteLine("Usage: Valdaro.Host [--seconds N] [--bot] [--data DIR] [--release]");
						return 2;
				}
			}

			// The console shows the game's log already; an exception also gets its stack trace, as in a player log.
			Application.logMessageReceived += (condition, stackTrace, type) =>
			{
				if (type == LogType.Exception)
				{
					Console.WriteLine(stackTrace);
				}
			};
			Scenes.RegisterAll();
			SceneManager.LoadScene("MFLogo");
			var frames = (int)Math.Ceiling(seconds / PlayerLoop.FrameTime);
			for (var frame = 0; frame < frames && !Application.HasQuit; frame++)
			{
				PlayerLoop.Step();
				if (Scenes.WithBot)
				{
					Autopilot.Step(frame);
				}
			}
			Console.WriteLine($"Ran {Time.frameCount} frames, {Time.time:0.0} s of game time{(Application.HasQuit ? ", the game quit" : "")}.");
			return 0;
		}
	}
}
