// Builds a scene's objects when it loads, from data/<Scene>.json, as the missing scene files would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
	/// <summary>
	/// Scene file shape: { "ObjectName": { "ComponentType": { inspector fields }, ..., "tag": "MainCamera",
	/// "active": false, "children": { "ChildName": { same shape } } }, ... }. Objects are built inactive, their
	/// components added, the fields applied with JsonUtility.FromJsonOverwrite, then the roots are activated in order.
	/// </summary>
	public static class SceneBuilder
	{
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		public static string DataDir { get; private set; }

		public static void Attach(string dataDir)
		{
			DataDir = dataDir;
			SceneManager.sceneLoaded -= OnSceneLoaded;
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		public static void Detach() { SceneManager.sceneLoaded -= OnSceneLoaded; }

		/// <summary>
		/// The folder data (the one with the scenes) above the working directory.
		/// </summary>
		public static string FindDataDir()
		{
			for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
			{
				string path = Path.Combine(dir.FullName, "data");
				if (File.Exists(Path.Combine(path, "Login.json")))
					return path;
			}
			throw new DirectoryNotFoundException("data");
		}

		static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			Console.WriteLine("[host] scene " + scene.name);
			Build(scene.name);
		}

		public static void Build(string scene)
		{
			string path = Path.Combine(DataDir, scene + ".json");
			if (!File.Exists(path))
			{
				Console.WriteLine("[host] no scene data " + path);
				return;
			}
			JObject file = JObject.Parse(File.ReadAllText(path));
			List<KeyValuePair<GameObject, JObject>> built = new List<KeyValuePair<GameObject, JObject>>();
			List<GameObject> roots = new List<GameObject>();
			foreach (JProperty p in file.Properties())
			{
				GameObject go = Create(p.Name, (JObject)p.Value, null, built);
				if (((JObject)p.Value).Value<bool?>("active") != false)
					roots.Add(go);
			}
			foreach (KeyValuePair<GameObject, JObject> b in built)
				foreach (JProperty p in b.Value.Properties())
					if (IsComponent(p.Name))
						JsonUtility.FromJsonOverwrite(p.Value.ToString(), b.Key.GetComponent(FindType(p.Name)));
			foreach (GameObject root in roots)
				root.SetActive(true);
		}

		static bool IsComponent(string key) { return key != "children" && key != "active" && key != "tag"; }

		static GameObject Create(string name, JObject spec, Transform parent, List<KeyValuePair<GameObject, JObject>> built)
		{
			GameObject go = new GameObject(name);
			if (parent == null || spec.Value<bool?>("active") == false)
				go.SetActive(false);
			if (parent != null)
				go.transform.SetParent(parent, false);
			if (spec["tag"] != null)
				go.tag = (string)spec["tag"];
			built.Add(new KeyValuePair<GameObject, JObject>(go, spec));
			foreach (JProperty p in spec.Properties())
				if (IsComponent(p.Name) && go.GetComponent(FindType(p.Name)) == null)
					go.AddComponent(FindType(p.Name));
			JObject children = spec["children"] as JObject;
			if (children != null)
				foreach (JProperty c in children.Properties())
					Create(c.Name, (JObject)c.Value, go.transform, built);
			return go;
		}

		/// <summary>
		/// A component type by its name (or full name), from the game, the engine or the plug-ins.
		/// </summary>
		public static Type FindType(string name)
		{
			if (s_types.Count == 0)
				foreach (string asm in new[] { "Plugins", "UnityEngine", "Game" })
					foreach (Type t in Assembly.Load(asm).GetTypes())
						if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
							s_types[t.Name] = s_types[t.FullName] = t;
			Type found;
			if (!s_types.TryGetValue(name, out found))
				throw new ArgumentException("No component type " + name);
			return found;
		}
	}
}
