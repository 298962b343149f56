// Stands in for the Thrift C# fork the SDK was built on (TMemoryBuffer(byte[], int offset), static DeSerialize<T>(TProtocol)); the compact encoding is ApacheThrift's.
extern alias ApacheThrift;
using System.Threading;
using Apache = ApacheThrift::Thrift;

namespace Thrift.Protocol
{
	public enum TType : byte { Stop = 0, Bool = 2, Byte = 3, Double = 4, I16 = 6, I32 = 8, I64 = 10, String = 11, Struct = 12, Map = 13, Set = 14, List = 15 }

	public struct TField
	{
		public string Name;
		public TType Type;
		public short ID;
		public TField(string name, TType type, short id) { Name = name; Type = type; ID = id; }
	}

	public struct TList
	{
		public TType ElementType;
		public int Count;
		public TList(TType elementType, int count) { ElementType = elementType; Count = count; }
	}

	public interface TBase
	{
		void Read(TProtocol iprot);
		void Write(TProtocol oprot);
	}

	/// <summary>
	/// Every method blocks on the ApacheThrift async call with Wait or Result. A failure therefore
	/// arrives as an AggregateException wrapping the protocol or transport exception, not as that
	/// exception itself, as a synchronous Thrift library would throw it.
	/// </summary>
	public abstract class TProtocol
	{
		protected Apache.Protocol.TProtocol P;
		static readonly CancellationToken None = CancellationToken.None;

		public void WriteStructBegin(string name) { P.WriteStructBeginAsync(new Apache.Protocol.Entities.TStruct(name), None).Wait(); }
		public void WriteStructEnd() { P.WriteStructEndAsync(None).Wait(); }
		public void WriteFieldBegin(TField f) { P.WriteFieldBeginAsync(new Apache.Protocol.Entities.TField(f.Name, (Apache.Protocol.Entities.TType)f.Type, f.ID), None).Wait(); }
		public void WriteFieldEnd() { P.WriteFieldEndAsync(None).Wait(); }
		public void WriteFieldStop() { P.WriteFieldStopAsync(None).Wait(); }
		public void WriteListBegin(TList l) { P.WriteListBeginAsync(new Apache.Protocol.Entities.TList((Apache.Protocol.Entities.TType)l.ElementType, l.Count), None).Wait(); }
		public void WriteListEnd() { P.WriteListEndAsync(None).Wait(); }
		public void WriteBool(bool v) { P.WriteBoolAsync(v, None).Wait(); }
		public void WriteByte(sbyte v) { P.WriteByteAsync(v, None).Wait(); }
		public void WriteI16(short v) { P.WriteI16Async(v, None).Wait(); }
		public void WriteI32(int v) { P.WriteI32Async(v, None).Wait(); }
		public void WriteI64(long v) { P.WriteI64Async(v, None).Wait(); }
		public void WriteDouble(double v) { P.WriteDoubleAsync(v, None).Wait(); }
		public void WriteString(string v) { P.WriteStringAsync(v, None).Wait(); }
		public void WriteBinary(byte[] v) { P.WriteBinaryAsync(v, None).Wait(); }

		public void ReadStructBegin() { P.ReadStructBeginAsync(None).AsTask().Wait(); }
		public void ReadStructEnd() { P.ReadStructEndAsync(None).Wait(); }
		public TField ReadFieldBegin()
		{
			var f = P.ReadFieldBeginAsync(None).AsTask().Result;
			return new TField(f.Name, (TType)f.Type, f.ID);
		}
		public void ReadFieldEnd() { P.ReadFieldEndAsync(None).Wait(); }
		public TList ReadListBegin()
		{
			var l = P.ReadListBeginAsync(None).AsTask().Result;
			return new TList((TType)l.ElementType, l.Count);
		}
		public void ReadListEnd() { P.ReadListEndAsync(None).Wait(); }
		public bool ReadBool() { return P.ReadBoolAsync(None).AsTask().Result; }
		public sbyte ReadByte() { return P.ReadByteAsync(None).AsTask().Result; }
		public short ReadI16() { return P.ReadI16Async(None).AsTask().Result; }
		public int ReadI32() { return P.ReadI32Async(None).AsTask().Result; }
		public long ReadI64() { return P.ReadI64Async(None).AsTask().Result; }
		public double ReadDouble() { return P.ReadDoubleAsync(None).AsTask().Result; }
		public string ReadString() { return P.ReadStringAsync(None).AsTask().Result; }
		public byte[] ReadBinary() { return P.ReadBinaryAsync(None).AsTask().Result; }
		public void Skip(TType type) { Apache.Protocol.Utilities.TProtocolUtil.SkipAsync(P, (Apache.Protocol.Entities.TType)type, None).Wait(); }
	}

	public class TCompactProtocol : TProtocol
	{
		public TCompactProtocol(Thrift.Transport.TTransport trans)
		{
			P = new Apache.Protocol.TCompactProtocol(trans.Inner);
		}
	}
}

namespace Thrift.Transport
{
	using Thrift.Protocol;

	public abstract class TTransport
	{
		internal Apache.Transport.Client.TMemoryBufferTransport Inner;
	}

	public class TMemoryBuffer : TTransport
	{
		public TMemoryBuffer()
		{
			Inner = new Apache.Transport.Client.TMemoryBufferTransport(new Apache.TConfiguration(), 256);
		}

		// Reads the bytes of data from offset on.
		public TMemoryBuffer(byte[] data, int offset)
		{
			byte[] buf = new byte[data.Length - offset];
			System.Array.Copy(data, offset, buf, 0, buf.Length);
			Inner = new Apache.Transport.Client.TMemoryBufferTransport(buf, new Apache.TConfiguration());
		}

		public byte[] GetBuffer()
		{
			return Inner.GetBuffer();
		}

		public static T DeSerialize<T>(TProtocol prot) where T : TBase, new()
		{
			T t = new T();
			t.Read(prot);
			return t;
		}
	}
}
