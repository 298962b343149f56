// Stand-in for SmartLocalization's LanguageManager: English texts read from data/Language.json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SmartLocalization
{
	public class LanguageManager
	{
		public static string LanguageFile;

		static LanguageManager s_instance;
		readonly Dictionary<string, string> m_texts;

		LanguageManager(Dictionary<string, string> texts) { m_texts = texts; }

		public static LanguageManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					string path = LanguageFile ?? FindFile();
					s_instance = new LanguageManager(path != null
						? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
						: new Dictionary<string, string>());
					if (path == null) UnityEngine.Debug.LogError("Language.json not found");
				}
				return s_instance;
			}
		}

		static string FindFile()
		{
			for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
			{
				string path = Path.Combine(dir.FullName, "data", "Language.json");
				if (File.Exists(path)) return path;
			}
			return null;
		}

		public string GetTextValue(string key)
		{
			string text;
			return key != null && m_texts.TryGetValue(key, out text) ? text : key;
		}
	}
}
