// Stands in for MsgPack.Cli's object model (MessagePackObject, MessagePackObjectDictionary); the byte encoding is the MessagePack package's.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;

namespace MsgPack
{
	/// <summary>
	/// One MessagePack value: nil, bool, integer (long or ulong), float, double, string, binary, array or map.
	/// </summary>
	public struct MessagePackObject : IEquatable<MessagePackObject>
	{
		private readonly object mValue;

		public static readonly MessagePackObject Nil = new MessagePackObject();

		private MessagePackObject(object value) { mValue = value; }

		public MessagePackObject(IList<MessagePackObject> list) { mValue = list; }

		public MessagePackObject(MessagePackObjectDictionary map) { mValue = map; }

		public bool IsNil { get { return mValue == null; } }

		public object ToObject() { return mValue; }

		public static implicit operator MessagePackObject(bool v) { return new MessagePackObject(v); }
		public static implicit operator MessagePackObject(int v) { return new MessagePackObject((long)v); }
		public static implicit operator MessagePackObject(long v) { return new MessagePackObject(v); }
		public static implicit operator MessagePackObject(ulong v) { return v <= long.MaxValue ? new MessagePackObject((long)v) : new MessagePackObject((object)v); }
		public static implicit operator MessagePackObject(float v) { return new MessagePackObject(v); }
		public static implicit operator MessagePackObject(double v) { return new MessagePackObject(v); }
		public static implicit operator MessagePackObject(string v) { return new MessagePackObject((object)v); }
		public static implicit operator MessagePackObject(byte[] v) { return new MessagePackObject((object)v); }

		public static explicit operator string(MessagePackObject o) { return o.AsString(); }

		/// <summary>
		/// A value of another kind fails here with an InvalidCastException, FormatException or
		/// OverflowException from the cast or Convert call, where MsgPack.Cli throws
		/// InvalidOperationException. Convert also lets these methods parse a numeric string and
		/// round a float, so 3.7 gives 4 from AsInt32. MsgPack.Cli refuses both.
		/// </summary>
		public bool AsBoolean() { return (bool)mValue; }
		public int AsInt32() { return System.Convert.ToInt32(mValue, CultureInfo.InvariantCulture); }
		public long AsInt64() { return System.Convert.ToInt64(mValue, CultureInfo.InvariantCulture); }
		public float AsSingle() { return System.Convert.ToSingle(mValue, CultureInfo.InvariantCulture); }

		public string AsString()
		{
			byte[] b = mValue as byte[];
			return b != null ? Encoding.UTF8.GetString(b) : (string)mValue;
		}

		public IList<MessagePackObject> AsList() { return (IList<MessagePackObject>)mValue; }

		public MessagePackObjectDictionary AsDictionary() { return (MessagePackObjectDictionary)mValue; }

		/// <summary>
		/// A string gives itself; any other value gives its JSON text.
		/// </summary>
		public override string ToString()
		{
			if (mValue is string)
				return (string)mValue;
			StringBuilder sb = new StringBuilder();
			AppendJson(sb, this);
			return sb.ToString();
		}

		private static void AppendJson(StringBuilder sb, MessagePackObject o)
		{
			object v = o.mValue;
			if (v == null) sb.Append("null");
			else if (v is bool) sb.Append((bool)v ? "true" : "false");
			else if (v is string) sb.Append(JsonConvert.ToString((string)v));
			else if (v is byte[]) sb.Append('"').Append(System.Convert.ToBase64String((byte[])v)).Append('"');
			else if (v is float) sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture));
			else if (v is double) sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture));
			else if (v is MessagePackObjectDictionary) {
				sb.Append('{');
				bool first = true;
				foreach (KeyValuePair<MessagePackObject, MessagePackObject> e in (MessagePackObjectDictionary)v) {
					if (!first) sb.Append(',');
					first = false;
					sb.Append(JsonConvert.ToString(e.Key.ToString())).Append(':');
					AppendJson(sb, e.Value);
				}
				sb.Append('}');
			}
			else if (v is IList<MessagePackObject>) {
				sb.Append('[');
				bool first = true;
				foreach (MessagePackObject e in (IList<MessagePackObject>)v) {
					if (!first) sb.Append(',');
					first = false;
					AppendJson(sb, e);
				}
				sb.Append(']');
			}
			else sb.Append(System.Convert.ToString(v, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Wraps a plain value: null, bool, a number, string, byte[], an enum (by name), a MessagePackObject, a
		/// dictionary (map) or a list (array).
		/// </summary>
		public static MessagePackObject FromObject(object v)
		{
			if (v == null) return Nil;
			if (v is MessagePackObject) return (MessagePackObject)v;
			if (v is MessagePackObjectDictionary) return new MessagePackObject((MessagePackObjectDictionary)v);
			if (v is Enum) return v.ToString();
			if (v is bool || v is string || v is byte[] || v is float || v is double || v is long) return new MessagePackObject(v);
			if (v is ulong) return (ulong)v;
			if (v is sbyte || v is byte || v is short || v is ushort || v is int || v is uint)
				return System.Convert.ToInt64(v, CultureInfo.InvariantCulture);
			System.Collections.IDictionary d = v as System.Collections.IDictionary;
			if (d != null) {
				MessagePackObjectDictionary map = new MessagePackObjectDictionary();
				foreach (System.Collections.DictionaryEntry e in d)
					map[FromObject(e.Key)] = FromObject(e.Value);
				return new MessagePackObject(map);
			}
			List<MessagePackObject> list = new List<MessagePackObject>();
			foreach (object e in (System.Collections.IEnumerable)v)
				list.Add(FromObject(e));
			return new MessagePackObject(list);
		}

		public bool Equals(MessagePackObject other)
		{
			// Compares the stored objects with object.Equals. Two byte arrays are equal only when
			// they are the same array, and a string never equals its UTF-8 bytes, which also holds
			// for map keys. MsgPack.Cli compares binary and string values by content.
			return Equals(mValue, other.mValue);
		}

		public override bool Equals(object obj)
		{
			return obj is MessagePackObject && Equals((MessagePackObject)obj);
		}

		public override int GetHashCode()
		{
			return mValue == null ? 0 : mValue.GetHashCode();
		}
	}

	/// <summary>
	/// A MessagePack map.
	/// </summary>
	public class MessagePackObjectDictionary : Dictionary<MessagePackObject, MessagePackObject>
	{
	}

	public static class Packing
	{
		public static byte[] Pack(MessagePackObject o)
		{
			ArrayBufferWriter<byte> buffer = new ArrayBufferWriter<byte>();
			MessagePack.MessagePackWriter w = new MessagePack.MessagePackWriter(buffer);
			Write(ref w, o);
			w.Flush();
			return buffer.WrittenSpan.ToArray();
		}

		private static void Write(ref MessagePack.MessagePackWriter w, MessagePackObject o)
		{
			object v = o.ToObject();
			if (v == null) w.WriteNil();
			else if (v is bool) w.Write((bool)v);
			else if (v is long) w.Write((long)v);
			else if (v is ulong) w.Write((ulong)v);
			else if (v is float) w.Write((float)v);
			else if (v is double) w.Write((double)v);
			else if (v is string) w.Write((string)v);
			else if (v is byte[]) w.Write((byte[])v);
			else if (v is MessagePackObjectDictionary) {
				MessagePackObjectDictionary map = (MessagePackObjectDictionary)v;
				w.WriteMapHeader(map.Count);
				foreach (KeyValuePair<MessagePackObject, MessagePackObject> e in map) {
					Write(ref w, e.Key);
					Write(ref w, e.Value);
				}
			} else {
				IList<MessagePackObject> list = (IList<MessagePackObject>)v;
				w.WriteArrayHeader(list.Count);
				foreach (MessagePackObject e in list)
					Write(ref w, e);
			}
		}
	}

	public static class Unpacking
	{
		/// <summary>
		/// Returns the value itself and ignores any bytes after the first value. MsgPack.Cli's
		/// UnpackObject(byte[]) returns an UnpackingResult holding the value and the count of bytes
		/// read.
		/// </summary>
		public static MessagePackObject UnpackObject(byte[] data)
		{
			MessagePack.MessagePackReader r = new MessagePack.MessagePackReader(new ReadOnlyMemory<byte>(data));
			return Read(ref r);
		}

		private static MessagePackObject Read(ref MessagePack.MessagePackReader r)
		{
			switch (r.NextMessagePackType) {
			case MessagePack.MessagePackType.Nil:
				r.ReadNil();
				return MessagePackObject.Nil;
			case MessagePack.MessagePackType.Boolean:
				return r.ReadBoolean();
			case MessagePack.MessagePackType.Integer:
				return r.NextCode == MessagePack.MessagePackCode.UInt64 ? (MessagePackObject)r.ReadUInt64() : r.ReadInt64();
			case MessagePack.MessagePackType.Float:
				return r.NextCode == MessagePack.MessagePackCode.Float32 ? (MessagePackObject)r.ReadSingle() : r.ReadDouble();
			case MessagePack.MessagePackType.String:
				return r.ReadString();
			case MessagePack.MessagePackType.Binary:
				return r.ReadBytes().Value.ToArray();
			case MessagePack.MessagePackType.Array: {
					int n = r.ReadArrayHeader();
					List<MessagePackObject> list = new List<MessagePackObject>(n);
					for (int i = 0; i < n; i++)
						list.Add(Read(ref r));
					return new MessagePackObject(list);
				}
			case MessagePack.MessagePackType.Map: {
					int n = r.ReadMapHeader();
					MessagePackObjectDictionary map = new MessagePackObjectDictionary();
					for (int i = 0; i < n; i++) {
						MessagePackObject k = Read(ref r);
						map[k] = Read(ref r);
					}
					return new MessagePackObject(map);
				}
			default:
				// An extension value ends here and throws, where MsgPack.Cli unpacks it as a
				// MessagePackExtendedTypeObject.
				throw new FormatException("Unsupported MessagePack type " + r.NextMessagePackType);
			}
		}
	}
}

namespace MsgPack.Serialization { static class Placeholder { } }
