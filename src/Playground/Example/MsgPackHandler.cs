using System;
using System.Collections.Generic;
using System.IO;
using MsgPack;

namespace Playground.Example
{
	/// <summary>
	/// The data driver over MessagePack. A map comes back as MessagePackObjectDictionary, or as
	/// Dictionary&lt;string, object&gt; of boxed MessagePackObject values when asked for; an array as
	/// List&lt;object&gt; of boxed MessagePackObject; anything else, and object, as a boxed MessagePackObject,
	/// whose ToString is JSON.
	/// </summary>
	public class MsgPackHandler : IDataDriver
	{
		public byte[] Serialize<T>(T obj)
		{
			return obj == null ? null : Packing.Pack(MessagePackObject.FromObject(obj));
		}

		public T Deserialize<T>(byte[] data)
		{
			if (data == null)
				return default(T);
			MessagePackObject o = Unpacking.UnpackObject(data);
			Type t = typeof(T);
			if (t == typeof(Dictionary<string, object>)) {
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (KeyValuePair<MessagePackObject, MessagePackObject> e in o.AsDictionary())
					d[e.Key.ToString()] = e.Value;
				return (T)(object)d;
			}
			if (t == typeof(List<object>)) {
				List<object> l = new List<object>();
				foreach (MessagePackObject e in o.AsList())
					l.Add(e);
				return (T)(object)l;
			}
			if (t == typeof(object) || t == typeof(MessagePackObject))
				return (T)(object)o;
			object v = o.ToObject();
			return v is T ? (T)v : default(T);
		}

		public T Deserialize<T>(Category category, string type, byte[] data)
		{
			return Deserialize<T>(data);
		}

		public object Deserialize(Category category, string type, byte[] data)
		{
			return data == null ? null : Natural(Unpacking.UnpackObject(data));
		}

		public object Deserialize(Stream stream)
		{
			MemoryStream ms = new MemoryStream();
			stream.CopyTo(ms);
			return Natural(Unpacking.UnpackObject(ms.ToArray()));
		}

		private static object Natural(MessagePackObject o)
		{
			MessagePackObjectDictionary map = o.ToObject() as MessagePackObjectDictionary;
			return map != null ? (object)map : o;
		}
	}
}
