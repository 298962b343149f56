// Stands in for UnityEngine.PlayerPrefs: kept in PlayerPrefs.json under Application.persistentDataPath, written by Save.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		static Store s_store;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Store Data
		{
			get
			{
				if (s_store == null)
				{
					string path = FilePath;
					s_store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
				}
				return s_store;
			}
		}

		internal static void Forget() { s_store = null; }

		static void Remove(string key)
		{
			Data.ints.Remove(key);
			Data.floats.Remove(key);
			Data.strings.Remove(key);
		}

		public static bool HasKey(string key) { return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { Remove(key); }

		public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; }
		public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; }
		public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value; }

		public static int GetInt(string key) { int v; return Data.ints.TryGetValue(key, out v) ? v : 0; }
		public static float GetFloat(string key) { float v; return Data.floats.TryGetValue(key, out v) ? v : 0f; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }

		/// <summary>
		/// Only this call writes the file, unlike Unity, which also saves on quit.
		/// </summary>
		public static void Save()
		{
			if (s_store != null)
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_store, Formatting.Indented));
		}
	}
}
