using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using MsgPack;

namespace Playground.Utils
{
	/// <summary>
	/// Byte and time helpers. Numbers on the wire are little-endian.
	/// </summary>
	public static class Convert
	{
		/// <summary>
		/// Milliseconds since the Unix epoch, UTC.
		/// </summary>
		public static long NetTime()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		public static ushort ToUInt16(byte[] data, int offset)
		{
			return (ushort)(data[offset] | data[offset + 1] << 8);
		}

		public static long ToLong(byte[] data, int offset)
		{
			return System.Buffers.Binary.BinaryPrimitives.ReadInt64LittleEndian(new ReadOnlySpan<byte>(data, offset, 8));
		}

		/// <summary>
		/// Decodes a props blob: a MessagePack map. Maps become HybridDictionary, arrays List&lt;object&gt;, integers
		/// int (long when they do not fit), floats float or double, nil null.
		/// </summary>
		public static HybridDictionary ToProps(byte[] data)
		{
			return ToPropValue(Unpacking.UnpackObject(data)) as HybridDictionary;
		}

		/// <summary>
		/// Merges an update into the current props and returns them: each key of the update replaces the current
		/// value, and a null (nil) value removes the key.
		/// </summary>
		public static HybridDictionary ProcessPropsMap(HybridDictionary current, HybridDictionary update)
		{
			if (update == null)
				return current;
			foreach (System.Collections.DictionaryEntry e in update) {
				if (e.Value == null)
					current.Remove(e.Key);
				else
					current[e.Key] = e.Value;
			}
			return current;
		}

		private static object ToPropValue(MessagePackObject o)
		{
			object v = o.ToObject();
			MessagePackObjectDictionary map = v as MessagePackObjectDictionary;
			if (map != null) {
				HybridDictionary d = new HybridDictionary();
				foreach (KeyValuePair<MessagePackObject, MessagePackObject> e in map)
					d[e.Key.ToString()] = ToPropValue(e.Value);
				return d;
			}
			IList<MessagePackObject> list = v as IList<MessagePackObject>;
			if (list != null) {
				List<object> l = new List<object>();
				foreach (MessagePackObject e in list)
					l.Add(ToPropValue(e));
				return l;
			}
			if (v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue)
				return (int)(long)v;
			return v;
		}
	}
}
