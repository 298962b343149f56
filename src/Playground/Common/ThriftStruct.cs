/*
 * Serializes any subclass through reflection rather than per-struct code. Fields() lists the
 * public instance fields once per runtime type and caches them. Write walks them in that order,
 * giving field i the id i+1, and Read maps each incoming id back to the same index. TypeOf picks
 * the Thrift type for a CLR type, and WriteValue and ReadValue recurse into lists and nested
 * structs, so both ends must declare the same fields in the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Thrift.Protocol;

namespace Playground.Common
{
	/// <summary>
	/// Thrift read and write for the game-socket structs. The public fields of a struct are its Thrift fields, with
	/// ids 1, 2, 3... in declaration order. Types: bool, sbyte (byte), short, int and enums (i32), long, double,
	/// string, byte[] (binary), List of any of these, and nested structs. A null field is left out; unknown ids are
	/// skipped, so a reader tolerates fields it does not know.
	/// </summary>
	public abstract class ThriftStruct : TBase
	{
		/// <summary>
		/// Shared by every subclass and by any thread, hence the lock in Fields.
		/// </summary>
		private static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

		private FieldInfo[] Fields()
		{
			lock (sFields) {
				FieldInfo[] f;
				if (!sFields.TryGetValue(GetType(), out f)) {
					// Sorting by metadata token keeps the order fixed from call to call; inserting
					// a field ahead of others shifts the id of every later one.
					f = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(x => x.MetadataToken).ToArray();
					sFields[GetType()] = f;
				}
				return f;
			}
		}

		public void Write(TProtocol oprot)
		{
			oprot.WriteStructBegin(GetType().Name);
			FieldInfo[] fields = Fields();
			for (int i = 0; i < fields.Length; i++) {
				object v = fields[i].GetValue(this);
				// Only reference-typed fields can be null; bool, int and other value fields are
				// always written, even at their default.
				if (v == null)
					continue;
				TType t = TypeOf(fields[i].FieldType);
				// Example: the third field in the list is written with id 3.
				oprot.WriteFieldBegin(new TField(fields[i].Name, t, (short)(i + 1)));
				WriteValue(oprot, t, v);
				oprot.WriteFieldEnd();
			}
			oprot.WriteFieldStop();
			oprot.WriteStructEnd();
		}

		public void Read(TProtocol iprot)
		{
			iprot.ReadStructBegin();
			FieldInfo[] fields = Fields();
			while (true) {
				TField field = iprot.ReadFieldBegin();
				if (field.Type == TType.Stop)
					break;
				int i = field.ID - 1;
				// A known id whose wire type differs from the field's type is skipped too, leaving
				// the field unchanged.
				if (i >= 0 && i < fields.Length && TypeOf(fields[i].FieldType) == field.Type)
					fields[i].SetValue(this, ReadValue(iprot, fields[i].FieldType));
				else
					iprot.Skip(field.Type);
				iprot.ReadFieldEnd();
			}
			iprot.ReadStructEnd();
		}

		private static TType TypeOf(Type t)
		{
			if (t == typeof(bool)) return TType.Bool;
			if (t == typeof(sbyte)) return TType.Byte;
			if (t == typeof(short)) return TType.I16;
			if (t == typeof(int) || t.IsEnum) return TType.I32;
			if (t == typeof(long)) return TType.I64;
			if (t == typeof(double)) return TType.Double;
			if (t == typeof(string) || t == typeof(byte[])) return TType.String;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return TType.List;
			return TType.Struct;
		}

		private static void WriteValue(TProtocol p, TType t, object v)
		{
			switch (t) {
			case TType.Bool: p.WriteBool((bool)v); break;
			case TType.Byte: p.WriteByte((sbyte)v); break;
			case TType.I16: p.WriteI16((short)v); break;
			// Convert.ToInt32 accepts both an int and a boxed enum, which TypeOf also maps to I32.
			case TType.I32: p.WriteI32(System.Convert.ToInt32(v)); break;
			case TType.I64: p.WriteI64((long)v); break;
			case TType.Double: p.WriteDouble((double)v); break;
			case TType.String:
				if (v is byte[]) p.WriteBinary((byte[])v); else p.WriteString((string)v);
				break;
			case TType.List:
				IList list = (IList)v;
				// The element type comes from the list's runtime generic argument, so a
				// List<string> writes String elements.
				TType et = TypeOf(v.GetType().GetGenericArguments()[0]);
				p.WriteListBegin(new TList(et, list.Count));
				foreach (object e in list)
					WriteValue(p, et, e);
				p.WriteListEnd();
				break;
			default: ((TBase)v).Write(p); break;
			}
		}

		private static object ReadValue(TProtocol p, Type type)
		{
			switch (TypeOf(type)) {
			case TType.Bool: return p.ReadBool();
			case TType.Byte: return p.ReadByte();
			case TType.I16: return p.ReadI16();
			// Enum fields are rebuilt with Enum.ToObject, since a boxed int cannot be set into an
			// enum field.
			case TType.I32: return type.IsEnum ? Enum.ToObject(type, p.ReadI32()) : (object)p.ReadI32();
			case TType.I64: return p.ReadI64();
			case TType.Double: return p.ReadDouble();
			case TType.String: return type == typeof(byte[]) ? (object)p.ReadBinary() : p.ReadString();
			case TType.List:
				Type et = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				TList tl = p.ReadListBegin();
				for (int i = 0; i < tl.Count; i++)
					list.Add(ReadValue(p, et));
				p.ReadListEnd();
				return list;
			default:
				// Any type not matched above is treated as a nested struct, which needs a
				// parameterless constructor and a TBase implementation.
				TBase s = (TBase)Activator.CreateInstance(type);
				s.Read(p);
				return s;
			}
		}
	}
}
