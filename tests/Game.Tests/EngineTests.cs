using System.Collections.Generic;
using Playground;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// The engine rules the game leans on, through the SDK's own UnityCallbacks.
	public class EngineTests
	{
		public EngineTests() { EngineLoop.Reset(); }

		[Fact]
		public void UpdateSubscribersRunOncePerFrame()
		{
			int calls = 0;
			UnityCallbacks.Callback del = () => calls++;
			UnityUtils.SubscribeUpdate(del);
			EngineLoop.Run(3);
			UnityUtils.UnsubscribeUpdate(del);
			EngineLoop.Frame();
			Assert.Equal(3, calls);
		}

		[Fact]
		public void DelayedPauseArrivesOneFrameAfterThePause()
		{
			var now = new List<bool>();
			var delayed = new List<bool>();
			UnityUtils.SubscribeOnPause(p => now.Add(p));
			UnityUtils.SubscribeOnPauseDelayed(p => delayed.Add(p));
			EngineLoop.Frame();
			EngineLoop.Pause(true);
			Assert.Equal(new[] { true }, now);
			Assert.Empty(delayed);
			EngineLoop.Frame();
			Assert.Equal(new[] { true }, delayed);
		}

		[Fact]
		public void CallbacksSurviveSceneLoadsAndComeBackAfterDestroy()
		{
			int quits = 0;
			UnityUtils.SubscribeOnQuit(() => quits++);
			GameObject host = UnityUtils.PlaygroundGameObject;
			SceneManager.LoadScene("Other");
			EngineLoop.Frame();
			Assert.True(host != null);

			Object.Destroy(host);
			EngineLoop.Frame();
			Assert.True(host == null);
			int updates = 0;
			UnityUtils.SubscribeUpdate(() => updates++);
			EngineLoop.Frame();
			Assert.Equal(1, updates);
			Assert.True(UnityUtils.PlaygroundGameObject != host);

			EngineLoop.Quit();
			Assert.Equal(0, quits); // the destroyed component took its subscribers along
		}
	}
}
