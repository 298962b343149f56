using System;
using System.Collections.Generic;
using UnityEngine;

namespace Playground
{
	/// <summary>
	/// Runs actions on the main thread, in the frame after they are queued or once their delay (seconds of
	/// Time.realtimeSinceStartup, so a paused timeScale does not hold them) has passed. Any thread may queue.
	/// </summary>
	public static class ThreadQueue
	{
		private class Item
		{
			public Action Action;
			public float Delay;
			public float Due = float.NaN;
		}

		private class Runner : MonoBehaviour
		{
			void Update()
			{
				Run();
			}
		}

		private static readonly List<Item> sItems = new List<Item>();
		private static Runner sRunner;

		public static void Initialize()
		{
			if (sRunner == null) {
				GameObject go = new GameObject("Playground ThreadQueue");
				UnityEngine.Object.DontDestroyOnLoad(go);
				sRunner = go.AddComponent<Runner>();
			}
		}

		public static void QueueOnMainThread(Action action)
		{
			QueueOnMainThread(action, 0f);
		}

		public static void QueueOnMainThread(Action action, float seconds)
		{
			lock (sItems) {
				sItems.Add(new Item { Action = action, Delay = seconds });
			}
		}

		private static void Run()
		{
			float now = Time.realtimeSinceStartup;
			List<Item> due = new List<Item>();
			lock (sItems) {
				for (int i = 0; i < sItems.Count; i++) {
					Item item = sItems[i];
					if (float.IsNaN(item.Due))
						item.Due = now + item.Delay;
					if (item.Due <= now) {
						due.Add(item);
						sItems.RemoveAt(i--);
					}
				}
			}
			foreach (Item item in due)
				item.Action();
		}
	}
}
