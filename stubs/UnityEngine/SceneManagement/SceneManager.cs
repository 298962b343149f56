// Stands in for UnityEngine.SceneManagement: scenes are names; the host builds a scene's objects in sceneLoaded.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single }

	public struct Scene
	{
		internal string m_name;

		public string name { get { return m_name ?? ""; } }
	}

	public static class SceneManager
	{
		static Scene s_active;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() { return s_active; }

		// In a frame the load happens at the end of it; outside a frame at once.
		public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }

		internal static void Activate(string name)
		{
			s_active = new Scene { m_name = name };
			UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
			if (handler != null)
				handler(s_active, LoadSceneMode.Single);
		}

		internal static void ResetActive() { s_active = new Scene(); }
	}
}
