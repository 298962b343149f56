// The start of the game: does Unity's part (scenes from data, the frame loop) until Ctrl+C or --frames N.
using System;
using System.IO;
using System.Threading;
using GameAnalyticsSDK.Events;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int frames = args.Length > 1 && args[0] == "--frames" ? int.Parse(args[1]) : -1;
			bool stop = false;
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop = true; };

			EngineLoop.DataPath = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
			SceneBuilder.Attach(SceneBuilder.FindDataDir());
			SceneManager.LoadScene("Login");

			// The game turns its own logging off (LoginMenu.Start); its analytics events show where it is.
			int logged = 0, errors = 0;
			for (int n = 0; !stop && n != frames; n++)
			{
				EngineLoop.Frame();
				for (; logged < GA_Design.Events.Count; logged++)
					Console.WriteLine("[game] " + GA_Design.Events[logged].Key);
				for (; errors < EngineLoop.Exceptions.Count; errors++)
					Console.WriteLine("[error] " + EngineLoop.Exceptions[errors]);
				Thread.Sleep(TimeSpan.FromSeconds(EngineLoop.FixedStep));
			}
			// On quit the game signs out, and AppController then reloads "Login": that scene is not built.
			SceneBuilder.Detach();
			EngineLoop.Quit();
		}
	}
}
