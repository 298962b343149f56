/*
 * Drives ServiceManager over an in-memory Connection that records each frame sent and injects
 * incoming frames through the same delegate notifications a real connection raises. The first test
 * sends two requests, answers them in reverse order and pushes a system message. It checks that
 * each reply is routed to its request's callback by frame id and that the push reaches the
 * registered ISysDelegate. The second test shortens the timeout, then checks that an unanswered
 * request fails with NET_TIMEOUT and that a dropped connection fails the pending request and
 * reports to Del.
 */
using System.Collections.Generic;
using Playground;
using Playground.Transport;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// ServiceManager between the SDK's protocols and an in-process connection.
	public class SdkServiceManagerTests
	{
		/// <summary>
		/// Open reports success at once, so Launch finishes within the call; Close does nothing, so
		/// only Drop raises OnClosed.
		/// </summary>
		class FakeConnection : Connection
		{
			public readonly List<byte[]> Sent = new List<byte[]>();
			public override void Open() { Notify(d => d.OnOpened(this, Error.NONE)); }
			public override void Close() { }
			public override void Send(byte[] data, object args = null) { Sent.Add(data); }
			/// <summary>
			/// Frames the message with ServiceManager.WriteFrame, the same header that ReadHeader
			/// parses from Sent.
			/// </summary>
			public void Receive(int type, ushort id, Thrift.Protocol.TBase msg) { Notify(d => d.OnData(this, ServiceManager.WriteFrame(type, id, msg), Error.NONE)); }
			public void Drop(Error err) { Notify(d => d.OnClosed(this, err)); }
		}

		class SysListener : Playground.Protocol.ISysDelegate
		{
			public string Reason;
			public void OnSysError(string reason, Error err) { Reason = reason + ":" + err; }
		}

		/// <summary>
		/// Reads the type and id from the header of the i-th frame sent; frames are sent in the
		/// order the requests were made.
		/// </summary>
		static ushort SentId(FakeConnection conn, int i, out int type)
		{
			ushort id;
			ServiceManager.ReadHeader(conn.Sent[i], out type, out id);
			return id;
		}

		/// <summary>
		/// EngineLoop.Reset destroys the SDK's main-thread queue, so ThreadQueue.Initialize has to
		/// follow it.
		/// </summary>
		public SdkServiceManagerTests()
		{
			EngineLoop.Reset();
			ThreadQueue.Initialize();
		}

		[Fact]
		public void RepliesReachTheirRequestsCallbackByIdAndPushesReachListeners()
		{
			var conn = new FakeConnection();
			var sm = new ServiceManager(conn);
			var sys = new Playground.Protocol.Sys(sm);
			var player = new Playground.Protocol.Player(sm);
			var listener = new SysListener();
			sys.Register(listener);
			Error launched = Error.GENERIC;
			sm.Launch(err => launched = err);
			Assert.Equal(Error.NONE, launched);

			var got = new List<string>();
			player.RequestScriptRequest("a", null, (type, data, info, props, profile, groups, areas, err) => got.Add("a:" + type + ":" + err));
			player.RequestScriptRequest("b", null, (type, data, info, props, profile, groups, areas, err) => got.Add("b:" + type + ":" + err));
			int typeA, typeB;
			ushort idA = SentId(conn, 0, out typeA), idB = SentId(conn, 1, out typeB);
			Assert.Equal((int)CommType.REQ_PLAYER_REQUEST, typeA);
			// Distinct ids are what let the replies below find their callbacks when they arrive in
			// reverse order.
			Assert.NotEqual(idA, idB);

			conn.Receive((int)CommType.RSP_PLAYER_REQUEST, idB, new RspPlayerRequest { Type = "B", Results = Error.NONE });
			conn.Receive((int)CommType.RSP_PLAYER_REQUEST, idA, new RspPlayerRequest { Type = "A", Results = Error.GENERIC });
			// Sent with id 0: a push is routed by its type to listeners, not to a pending
			// callback.
			conn.Receive((int)CommType.MSG_SYS_ERROR, 0, new MsgSysError { Data = "other device", Results = Error.NET_DISCONNECT_OTHER_DEVICE });

			// The callbacks ran inside Receive, in arrival order, so b comes before a.
			Assert.Equal(new[] { "b:B:NONE", "a:A:GENERIC" }, got);
			Assert.Equal("other device:NET_DISCONNECT_OTHER_DEVICE", listener.Reason);
		}

		[Fact]
		public void UnansweredRequestTimesOutAndALostConnectionFailsThePendingOnes()
		{
			float interval = ServiceManager.TimeoutInterval;
			// A static setting, restored in finally so that later tests keep the default.
			ServiceManager.TimeoutInterval = 1f;
			try {
				var conn = new FakeConnection();
				var sm = new ServiceManager(conn);
				var sys = new Playground.Protocol.Sys(sm);
				var netErrors = new List<Error>();
				sm.Launch(err => { });
				sm.Del = err => netErrors.Add(err);

				var errors = new List<Error>();
				sys.RequestSysClockSync(0, (delta, err) => errors.Add(err));
				EngineLoop.Run(20);
				Assert.Empty(errors);
				Assert.True(EngineLoop.RunUntil(() => errors.Count > 0, 30));
				Assert.Equal(new[] { Error.NET_TIMEOUT }, errors);

				sys.RequestSysClockSync(0, (delta, err) => errors.Add(err));
				// Drop fails the pending request at once with the close error and reports that
				// error once to Del.
				conn.Drop(Error.NET_CONN_FAILED);
				Assert.Equal(new[] { Error.NET_TIMEOUT, Error.NET_CONN_FAILED }, errors);
				Assert.Equal(new[] { Error.NET_CONN_FAILED }, netErrors);

				// Further frames bring no second callback to either request: the one that timed
				// out or the one the drop failed.
				EngineLoop.Run(60);
				Assert.Equal(2, errors.Count);
			} finally {
				ServiceManager.TimeoutInterval = interval;
			}
		}
	}
}
