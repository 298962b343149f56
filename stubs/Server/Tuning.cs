// Game server stand-in: the CMS packages in stubs/Server/data, served as App.Assets fetches them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using MsgPack;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// Each folder of the data folder is a package, served as a zip archive. A .json file is an asset whose JSON is
	/// sent as MessagePack under the file's name without extension (the client turns it back into JSON text); any
	/// other file is sent as it is. The "tuning" package's JSON is also what the server's rules read.
	/// </summary>
	public class Tuning
	{
		public class Package
		{
			public byte[] Zip;
			public string ETag;
		}

		private readonly Dictionary<string, Package> m_packages = new Dictionary<string, Package>();
		private readonly Dictionary<string, JToken> m_tuning = new Dictionary<string, JToken>();

		public Tuning(string dataDir)
		{
			foreach (string dir in Directory.GetDirectories(dataDir))
			{
				string name = Path.GetFileName(dir);
				MemoryStream ms = new MemoryStream();
				using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
				{
					foreach (string file in Directory.GetFiles(dir))
					{
						byte[] bytes = File.ReadAllBytes(file);
						string asset = Path.GetFileName(file);
						if (Path.GetExtension(file) == ".json")
						{
							JToken json = JToken.Parse(File.ReadAllText(file));
							asset = Path.GetFileNameWithoutExtension(file);
							if (name == "tuning")
								m_tuning[asset] = json;
							bytes = Pack(Plain(json));
						}
						using (Stream s = zip.CreateEntry(asset).Open())
							s.Write(bytes, 0, bytes.Length);
					}
				}
				byte[] b = ms.ToArray();
				m_packages[name] = new Package { Zip = b, ETag = "\"" + Convert.ToHexString(SHA1.HashData(b)) + "\"" };
			}
		}

		public Package this[string package]
		{
			get { Package p; return m_packages.TryGetValue(package, out p) ? p : null; }
		}

		/// <summary>
		/// A tuning file's JSON, by its key (file name without extension).
		/// </summary>
		public JToken Get(string key)
		{
			return m_tuning[key];
		}

		public static byte[] Pack(object value)
		{
			return Packing.Pack(MessagePackObject.FromObject(value));
		}

		/// <summary>
		/// MessagePack bytes as plain values: maps as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;.
		/// </summary>
		public static object Unpack(byte[] data)
		{
			return data == null || data.Length == 0 ? null : Plain(Unpacking.UnpackObject(data));
		}

		private static object Plain(MessagePackObject o)
		{
			object v = o.ToObject();
			MessagePackObjectDictionary map = v as MessagePackObjectDictionary;
			if (map != null)
			{
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (KeyValuePair<MessagePackObject, MessagePackObject> e in map)
					d[e.Key.ToString()] = Plain(e.Value);
				return d;
			}
			IList<MessagePackObject> list = v as IList<MessagePackObject>;
			if (list != null)
			{
				List<object> l = new List<object>();
				foreach (MessagePackObject e in list)
					l.Add(Plain(e));
				return l;
			}
			return v;
		}

		public static object Plain(JToken t)
		{
			switch (t.Type)
			{
				case JTokenType.Object:
					Dictionary<string, object> d = new Dictionary<string, object>();
					foreach (JProperty p in ((JObject)t).Properties())
						d[p.Name] = Plain(p.Value);
					return d;
				case JTokenType.Array:
					List<object> l = new List<object>();
					foreach (JToken e in (JArray)t)
						l.Add(Plain(e));
					return l;
				case JTokenType.Null:
					return null;
				default:
					return ((JValue)t).Value;
			}
		}
	}
}
