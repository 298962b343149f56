// Stands in for BestHTTP's WebSocket over System.Net.WebSockets; events run on the main thread in a frame's Update, as BestHTTP's do.
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP.WebSocket.Extensions
{
	public interface IExtension { }
}

namespace BestHTTP.WebSocket
{
	using BestHTTP.WebSocket.Extensions;

	public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
	public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
	public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);
	public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);
	public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

	public class WebSocket
	{
		private readonly Uri mUri;
		private readonly ClientWebSocket mSocket = new ClientWebSocket();
		private Task mSending = Task.CompletedTask;

		public OnWebSocketOpenDelegate OnOpen;
		public OnWebSocketMessageDelegate OnMessage;
		public OnWebSocketBinaryDelegate OnBinary;
		public OnWebSocketClosedDelegate OnClosed;
		public OnWebSocketErrorDelegate OnError;

		public WebSocket(Uri uri)
		{
			mUri = uri;
			// Nothing set on this request reaches the ClientWebSocket in this stub, unlike
			// BestHTTP, where InternalRequest is the request that performs the upgrade handshake.
			InternalRequest = new HTTPRequest(uri, null);
		}

		/// <summary>
		/// The extensions argument is ignored in this stub, whereas BestHTTP offers each given
		/// extension to the server during the opening handshake.
		/// </summary>
		public WebSocket(Uri uri, string origin, string protocol, params IExtension[] extensions) : this(uri)
		{
			if (!string.IsNullOrEmpty(protocol))
				mSocket.Options.AddSubProtocol(protocol);
			if (!string.IsNullOrEmpty(origin))
				mSocket.Options.SetRequestHeader("Origin", origin);
		}

		public HTTPRequest InternalRequest { get; private set; }

		// Kept for the callers; the socket answers pings and sends its own keep-alive.
		public bool StartPingThread { get; set; }
		public int PingFrequency { get; set; }

		public void Open()
		{
			HTTPManager.Setup();
			Task.Run(Run);
		}

		public void Send(byte[] buffer)
		{
			if (mSocket.State != WebSocketState.Open)
				return;
			lock (mSocket) {
				mSending = mSending.ContinueWith(t => mSocket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Binary, true, CancellationToken.None)).Unwrap();
			}
		}

		public void Close()
		{
			if (mSocket.State == WebSocketState.Open)
				mSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
		}

		private async Task Run()
		{
			try {
				await mSocket.ConnectAsync(mUri, CancellationToken.None);
				Post(delegate { if (OnOpen != null) OnOpen(this); });
				byte[] buffer = new byte[8192];
				MemoryStream message = new MemoryStream();
				while (true) {
					WebSocketReceiveResult r = await mSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (r.MessageType == WebSocketMessageType.Close) {
						ushort code = (ushort)(mSocket.CloseStatus ?? WebSocketCloseStatus.Empty);
						string reason = mSocket.CloseStatusDescription;
						if (mSocket.State == WebSocketState.CloseReceived)
							await mSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
						Post(delegate { if (OnClosed != null) OnClosed(this, code, reason); });
						return;
					}
					message.Write(buffer, 0, r.Count);
					if (!r.EndOfMessage)
						continue;
					byte[] data = message.ToArray();
					message.SetLength(0);
					if (r.MessageType == WebSocketMessageType.Binary)
						Post(delegate { if (OnBinary != null) OnBinary(this, data); });
					else
						Post(delegate { if (OnMessage != null) OnMessage(this, System.Text.Encoding.UTF8.GetString(data)); });
				}
			} catch (Exception ex) {
				Exception cause = ex;
				for (Exception e = ex; e != null; e = e.InnerException) {
					if (e is SocketException)
						cause = e;
				}
				Post(delegate { if (OnError != null) OnError(this, cause); });
			}
		}

		private void Post(Action a)
		{
			HTTPManager.OnMainThread(a);
		}
	}
}
