// Game-socket framing. One binary WebSocket message carries one frame:
//   [u16 CommType, little-endian][u16 request id, little-endian][body: the request/reply/push struct, Thrift TCompactProtocol]
// The body starts at HeaderSize (4). A request sent with a callback gets an id 1..65535 (0 is skipped when the
// counter wraps) and the server echoes that id in its reply's header. Requests sent without a callback and all
// pushes (MSG_*) carry id 0. WriteFrame and ReadHeader are the only place the header is written and read.
using System.Collections.Generic;
using Thrift.Protocol;
using Thrift.Transport;
using Playground.Utils;

namespace Playground.Transport
{
	public interface IManagerDelegate
	{
		bool OnReceive(int type, byte[] data, int offset, object callbackArgs);
		void OnError(int type, object cb, Error err);
	}

	/// <summary>
	/// Sends requests over the game connection and routes each received frame to the registered protocols. A
	/// request with a callback is kept under its id with its type until the reply comes; if no reply comes within
	/// TimeoutInterval seconds, or the connection is lost first, the protocols get OnError(request type, callback,
	/// error) instead.
	/// </summary>
	public class ServiceManager : IConnectionDelegate
	{
		public const int HeaderSize = 4;

		// The transport protocol version the auth server's reply must name (its fifth field).
		public const sbyte ProtocolVersion = 1;

		private class Pending
		{
			public int Type;
			public object Cb;
		}

		private Connection mConnection;
		private readonly List<IManagerDelegate> mDelegates = new List<IManagerDelegate>();
		private readonly Dictionary<ushort, Pending> mPending = new Dictionary<ushort, Pending>();
		private ushort mLastId;
		private ReqDel mLaunchDel;
		private bool mOpen;

		public static float TimeoutInterval { get; set; }

		static ServiceManager()
		{
			TimeoutInterval = 15f;
		}

		public ServiceManager(Connection conn)
		{
			Connection = conn;
		}

		/// <summary>
		/// Set anew on each reconnect; Launch opens it.
		/// </summary>
		public Connection Connection {
			get { return mConnection; }
			set {
				if (mConnection != null)
					mConnection.Unregister(this);
				mConnection = value;
				mOpen = false;
			}
		}

		/// <summary>
		/// Hears connection errors and closes once Launch has succeeded.
		/// </summary>
		public ReqDel Del { get; set; }

		public static bool ValidProtocol(sbyte protoV)
		{
			return protoV == ProtocolVersion;
		}

		public void Register(IManagerDelegate del)
		{
			if (!mDelegates.Contains(del))
				mDelegates.Add(del);
		}

		public void Unregister(IManagerDelegate del)
		{
			mDelegates.Remove(del);
		}

		/// <summary>
		/// Opens the connection; del hears NONE once it is open, or the error that stopped it.
		/// </summary>
		public void Launch(ReqDel del)
		{
			mLaunchDel = del;
			mConnection.Register(this);
			mConnection.Open();
		}

		public void Send(CommType type, TBase req, object cb)
		{
			Send((int)type, req, cb);
		}

		public void Send(int type, TBase req, object cb = null)
		{
			ushort id = 0;
			if (cb != null) {
				id = NextId();
				Pending p = new Pending { Type = type, Cb = cb };
				mPending[id] = p;
				ThreadQueue.QueueOnMainThread(delegate { Expire(id, p); }, TimeoutInterval);
			}
			mConnection.Send(WriteFrame(type, id, req));
		}

		/// <summary>
		/// Drops the pending requests without calling them back and closes the connection.
		/// </summary>
		public void Shutdown()
		{
			mPending.Clear();
			mLaunchDel = null;
			mConnection.Unregister(this);
			if (mOpen)
				mConnection.Close();
			mOpen = false;
		}

		public static byte[] WriteFrame(int type, ushort reqId, TBase body)
		{
			TMemoryBuffer trans = new TMemoryBuffer();
			body.Write(new TCompactProtocol(trans));
			byte[] b = trans.GetBuffer();
			byte[] frame = new byte[HeaderSize + b.Length];
			frame[0] = (byte)type;
			frame[1] = (byte)(type >> 8);
			frame[2] = (byte)reqId;
			frame[3] = (byte)(reqId >> 8);
			System.Array.Copy(b, 0, frame, HeaderSize, b.Length);
			return frame;
		}

		/// <summary>
		/// Returns the offset of the body.
		/// </summary>
		public static int ReadHeader(byte[] frame, out int type, out ushort reqId)
		{
			type = Convert.ToUInt16(frame, 0);
			reqId = Convert.ToUInt16(frame, 2);
			return HeaderSize;
		}

		private ushort NextId()
		{
			do {
				mLastId++;
			} while (mLastId == 0 || mPending.ContainsKey(mLastId));
			return mLastId;
		}

		private void Expire(ushort id, Pending p)
		{
			Pending q;
			if (mPending.TryGetValue(id, out q) && q == p) {
				mPending.Remove(id);
				NotifyError(p.Type, p.Cb, Error.NET_TIMEOUT);
			}
		}

		private void NotifyError(int type, object cb, Error err)
		{
			foreach (IManagerDelegate d in mDelegates.ToArray())
				d.OnError(type, cb, err);
		}

		private void Lost(Error err)
		{
			if (mLaunchDel != null) {
				ReqDel d = mLaunchDel;
				mLaunchDel = null;
				d(err);
				return;
			}
			if (!mOpen)
				return;
			mOpen = false;
			List<KeyValuePair<ushort, Pending>> pending = new List<KeyValuePair<ushort, Pending>>(mPending);
			mPending.Clear();
			foreach (KeyValuePair<ushort, Pending> p in pending)
				NotifyError(p.Value.Type, p.Value.Cb, err);
			if (Del != null)
				Del(err);
		}

		#region IConnectionDelegate

		public void OnOpened(Connection conn, Error result)
		{
			if (result == Error.NONE)
				mOpen = true;
			if (mLaunchDel != null) {
				ReqDel d = mLaunchDel;
				mLaunchDel = null;
				d(result);
			}
		}

		public void OnClosed(Connection conn, Error error)
		{
			Lost(error == Error.NONE ? Error.NET_CONN_DISCONNECT : error);
		}

		public void OnError(Connection conn, Error error)
		{
			Lost(error);
		}

		public void OnData(Connection conn, byte[] data, Error error)
		{
			if (error != Error.NONE || data.Length < HeaderSize)
				return;
			int type;
			ushort id;
			int offset = ReadHeader(data, out type, out id);
			object cb = null;
			Pending p;
			if (id != 0 && mPending.TryGetValue(id, out p)) {
				mPending.Remove(id);
				cb = p.Cb;
			}
			foreach (IManagerDelegate d in mDelegates.ToArray()) {
				if (d.OnReceive(type, data, offset, cb))
					return;
			}
			UnityEngine.Debug.Log("[Playground] Unhandled message: " + (CommType)type);
		}

		#endregion
	}
}
