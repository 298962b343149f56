/*
 * Wraps the chat protocol for the app layer. Request methods check the connection flag and forward
 * to Manager.Instance.ProtoChat, or fail their callback at once with INVALID_STATE. Protocol
 * callbacks set or clear that flag and pass events to registered IChatDelegate listeners through
 * Notify. A disconnect while connected can start a bounded reconnect loop that calls Login again
 * after ReconnectTime. It also tracks the newest message time per room, per channel and for
 * private messages, and can persist these marks to PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Playground.Utils;

using ProtoChatExternal = Playground.Protocol.Chat;

namespace Playground.App
{
	public class Chat: Notifier<IChatDelegate>, Protocol.IChatDelegate
	{
		// Constructor
		public Chat(ProtoChatExternal proto)
		{
			CacheMessages = true;
			mCacheRoom = new Dictionary<string, ulong>();
			mCacheChannel = new Dictionary<string, ulong>();
			mCachePM = 0;
			AutoReconnect = true;
			ReconnectTime = 1f;
			mReconnectAttempts = 0;
			MaxReconnectAttempts = 5;

			mReady = false;

			proto.Register(this);
		}

		// Requests
		public void Login(ReqDel del = null)
		{
			if (!mReady)
			{
				var gkey = Manager.LocalGame.Info.GKey;
				var pkey = Manager.LocalPlayer.Info.PKey;
				var ckey = Manager.LocalPlayer.Info.Name;
				var chatIP = Manager.ChatIP;

				Manager.Instance.ProtoChat.RequestLogin(chatIP, gkey, pkey, ckey, del);
			}
			else if (del != null)
			{
				del(Error.INVALID_STATE);
			}
		}

		/// <summary>
		/// Logout and the query requests below share one gate: they are sent only when mReady;
		/// otherwise the callback gets INVALID_STATE with null results, and with no callback the
		/// call does nothing.
		/// </summary>
		public void Logout(ReqDel del = null)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestLogout(del);
			}
			else if (del != null)
			{
				del(Error.INVALID_STATE);
			}
		}

		public void RoomJoin(string name, ReqChatPlayersMsgsDel del = null)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestRoomJoin(name, del);
			}
			else if(del != null)
			{
				del(null, null, Error.INVALID_STATE);
			}
		}

		public void RoomLeave(string name, ReqDel del = null)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestRoomLeave(name, del);
			}
			else if (del != null)
			{
				del(Error.INVALID_STATE);
			}
		}

		public void RoomMessages(string room, ReqChatMsgsDel del = null)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestRoomMessages(room, del);
			}
			else if (del != null)
			{
				del(null, Error.INVALID_STATE);
			}
		}

		public void RoomMembers(string room, ReqChatPlayersDel del = null)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestRoomMembers(room, del);
			}
			else if (del != null)
			{
				del(null, Error.INVALID_STATE);
			}
		}

		/// <summary>
		/// The send methods take no callback, so a send while disconnected is dropped with no
		/// error. The expires value, 172800 by default, is passed through unchanged.
		/// </summary>
		public void SendRoomMessage(string room, string message, byte[] data, int expires = 172800)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestSendRoomMessage(room, message, data, expires);
			}
		}

		public void ChannelMessages(string channel, ReqChatMsgsDel del = null)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestChannelMessages(channel, del);
			}
			else if (del != null)
			{
				del(null, Error.INVALID_STATE);
			}
		}

		public void ChannelMembers(string channel, ReqChatPlayersDel del = null)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestChannelMembers(channel, del);
			}
			else if (del != null)
			{
				del(null, Error.INVALID_STATE);
			}
		}

		public void SendChannelMessage(string channel, string message, byte[] data, int expires = 172800)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestSendChannelMessage(channel, message, data, expires);
			}
		}

		public void PrivateMessages(ReqChatMsgsDel del = null)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestPrivateMessages(del);
			}
			else if (del != null)
			{
				del(null, Error.INVALID_STATE);
			}
		}

		public void PrivateMessages(long from, ReqChatMsgsDel del = null)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestPrivateMessages(from, del);
			}
			else if (del != null)
			{
				del(null, Error.INVALID_STATE);
			}
		}

		public void SendPrivateMessage(ChatPlayer to, string message, byte[] data, int expires = 172800)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestSendPrivateMessage(to.Key, message, data, expires);
			}
		}

		public void SendPrivateMessage(long to, string message, byte[] data, int expires = 172800)
		{
			if (mReady)
			{
				Manager.Instance.ProtoChat.RequestSendPrivateMessage(to, message, data, expires);
			}
		}

		// Events
		public void OnChatConnected()
		{
			// The flag is set before notifying, so listeners that react to OnChatReady can send
			// requests that pass the mReady gate.
			mReady = true;

			Notify(delegate (IChatDelegate d) {
				d.OnChatReady();
			});
		}

		public void OnChatDisconnected(Error error)
		{
			// This is computed before mReady is cleared, so a reconnect is only considered if the
			// session was actually up; a failed first login or a repeated disconnect event does
			// not start another loop.
			bool shouldReconnect = mReady && AutoReconnect && mReconnectAttempts < MaxReconnectAttempts && Manager.IsOnline;

			mReady = false;

			// The protocol is closed even when no reconnect follows.
			if (Manager.Instance != null && Manager.Instance.ProtoChat != null)
				Manager.Instance.ProtoChat.Close();

			if (shouldReconnect)
			{
				if (ReconnectTime <= 0)
				{
					Reconnect();
				}
				else
				{
					DoReconnectTimer();
				}
			}

			Notify(delegate (IChatDelegate d) {
				d.OnChatDisconnected(error, shouldReconnect);
			});
		}

		public void OnChatError(Error error)
		{
			// Listeners see the error first, and then the same error goes through the disconnect
			// path, so every error also ends the session.
			Notify(delegate (IChatDelegate d) {
				d.OnChatError(error);
			});

			OnChatDisconnected(error);
		}

		public void OnChatMessage(ChatMsgType type, object src, ChatMsg msg)
		{
			// For channel and room messages, src is cast to the channel or room name string. Any
			// other message kind is ignored and sends no notification.
			switch ((Protocol.ChatMessages)type)
			{
				case Protocol.ChatMessages.PRIVATE:
					Notify(delegate (IChatDelegate d) {
						d.OnChatPrivateMessage(msg);
					});
					break;

				case Protocol.ChatMessages.CHANNEL:
					Notify(delegate (IChatDelegate d) {
						d.OnChatChannelMessage((string)src, msg);
					});
					break;

				case Protocol.ChatMessages.ROOM:
					Notify(delegate (IChatDelegate d) {
						d.OnChatRoomMessage((string)src, msg);
					});
					break;
			}
		}

		public void OnChatEvent(ChatMsgType type, string src, long pKey, string name)
		{
			// One ChatPlayer is built per event and shared by all listeners; event kinds other
			// than the four joins and leaves are ignored.
			ChatPlayer player = new ChatPlayer(name, pKey);

			switch ((Protocol.ChatEvents)type)
			{
				case Protocol.ChatEvents.CHANNEL_JOIN:
					Notify(delegate (IChatDelegate d) {
						d.OnChatChannelJoin(src, player);
					});
					break;

				case Protocol.ChatEvents.CHANNEL_LEAVE:
					Notify(delegate (IChatDelegate d) {
						d.OnChatChannelLeave(src, player);
					});
					break;

				case Protocol.ChatEvents.ROOM_JOIN:
					Notify(delegate (IChatDelegate d) {
						d.OnChatRoomJoin(src, player);
					});
					break;

				case Protocol.ChatEvents.ROOM_LEAVE:
					Notify(delegate (IChatDelegate d) {
						d.OnChatRoomLeave(src, player);
					});
					break;
			}
		}

		// Message Cache
		public bool CacheMessages { get; set; }

		/// <summary>
		/// Keeps the newest msg.Time seen, so a message that arrives out of order never moves a
		/// mark backwards. Example: with "lobby" at 120, a message with Time 90 leaves 120 and one
		/// with Time 150 raises it to 150. An unseen name starts at the message's time.
		/// </summary>
		public void CacheMessage(ChatMsg msg, ChatCacheType chatCacheType, string name = "")
		{
			if (msg == null)
				return;

			switch (chatCacheType)
			{
				case ChatCacheType.Channel:
				{
					if (!mCacheChannel.ContainsKey(name))
					{
						mCacheChannel.Add(name, msg.Time);
					}
					else if (mCacheChannel[name] < msg.Time)
					{
						mCacheChannel[name] = msg.Time;
					}
				}
				break;

				case ChatCacheType.Private:
				{
					if (mCachePM < msg.Time)
					{
						mCachePM = msg.Time;
					}
				}
				break;

				case ChatCacheType.Room:
				{
					if (!mCacheRoom.ContainsKey(name))
					{
						mCacheRoom.Add(name, msg.Time);
					}
					else if (mCacheRoom[name] < msg.Time)
					{
						mCacheRoom[name] = msg.Time;
					}
				}
				break;
			}
		}

		/// <summary>
		/// True when msg is no newer than the stored mark: with a mark of 150, a Time of 150 gives
		/// true and 151 gives false. A room or channel with no mark gives false.
		/// </summary>
		public bool CacheStatus(ChatMsg msg, ChatCacheType chatCacheType, string name = "")
		{
			switch (chatCacheType)
			{
				case ChatCacheType.Channel: return mCacheChannel.ContainsKey(name) ? mCacheChannel[name] >= msg.Time : false;
				case ChatCacheType.Private: return mCachePM >= msg.Time;
				case ChatCacheType.Room: return mCacheRoom.ContainsKey(name) ? mCacheRoom[name] >= msg.Time : false;
			}

			return false;
		}

		/// <summary>
		/// Names already in memory keep their in-memory mark; missing keys default to "0". The
		/// private mark is always overwritten from storage.
		/// </summary>
		public void LoadChatCache(string[] rooms, string[] channels)
		{
			foreach (string channel in channels)
			{
				if (!mCacheChannel.ContainsKey(channel))
					mCacheChannel.Add(channel, System.Convert.ToUInt64(PlayerPrefs.GetString("PlaygroundChatCacheChannel-" + channel, "0")));
			}

			foreach (string room in rooms)
			{
				if (!mCacheRoom.ContainsKey(room))
					mCacheRoom.Add(room, System.Convert.ToUInt64(PlayerPrefs.GetString("PlaygroundChatCacheRoom-" + room, "0")));
			}

			mCachePM = System.Convert.ToUInt64(PlayerPrefs.GetString("PlaygroundChatCachePrivate", "0"));
		}

		public void SaveChatCache()
		{
			foreach (KeyValuePair<string, ulong> channel in mCacheChannel)
			{
				PlayerPrefs.SetString("PlaygroundChatCacheChannel-" + channel.Key, channel.Value.ToString());
			}

			foreach (KeyValuePair<string, ulong> room in mCacheRoom)
			{
				PlayerPrefs.SetString("PlaygroundChatCacheRoom-" + room.Key, room.Value.ToString());
			}

			PlayerPrefs.SetString("PlaygroundChatCachePrivate", mCachePM.ToString());
		}

		/// <summary>
		/// Only the stored keys are deleted; the in-memory marks remain, so a later SaveChatCache
		/// writes them back.
		/// </summary>
		public void ClearChatCache(string[] rooms, string[] channels)
		{
			foreach (string channel in channels)
			{
				PlayerPrefs.DeleteKey("PlaygroundChatCacheChannel-" + channel);
			}

			foreach (string room in rooms)
			{
				PlayerPrefs.DeleteKey("PlaygroundChatCacheRoom-" + room);
			}

			PlayerPrefs.DeleteKey("PlaygroundChatCachePrivate");
		}

		// Auto Reconnect
		private void Reconnect()
		{
			// Each attempt is counted before Login is sent; success resets the counter, and
			// failure schedules the next try. When the limit is reached, the device is offline or
			// a session is already up, the counter resets and listeners get NET_RECONN_FAILED.
			// With the limit at 5, after five failed logins the next call gives up.
			if (mReconnectAttempts < MaxReconnectAttempts && Manager.IsOnline && !mReady)
			{
				mReconnectAttempts++;

				Login(delegate (Error err) {
					if (err == Error.NONE)
						mReconnectAttempts = 0;
					else
						DoReconnectTimer();
				});
			}
			else
			{
				mReconnectAttempts = 0;

				Notify(delegate (IChatDelegate d) {
					d.OnChatDisconnected(Error.NET_RECONN_FAILED, false);
				});
			}
		}

		private void DoReconnectTimer()
		{
			// The queued callback checks mReady and AutoReconnect again when it runs, so a
			// connection made, or auto-reconnect turned off, during the wait cancels the retry.
			var self = this;

			ThreadQueue.QueueOnMainThread(() => {
				if (!self.mReady && self.AutoReconnect)
					self.Reconnect();
			}, ReconnectTime);
		}

		public int MaxReconnectAttempts { get; set; }

		public bool AutoReconnect { get; set; }

		// Internal
		public bool IsConnected { get { return mReady; } }

		private bool mReady;
		private Dictionary<string, ulong> mCacheRoom;
		private Dictionary<string, ulong> mCacheChannel;
		private ulong mCachePM;

		private int mReconnectAttempts;
		public float ReconnectTime;
	}
}
