/*
 * Speaks a binary chat protocol over a websocket connection, and also asks the service manager for
 * a chat token over Thrift. Most requests carry a 16-bit request id, and their callback waits in
 * reqTable until the matching response arrives. Message sends carry no id and get no reply
 * callback. Incoming frames reach OnData, then ProcessData strips the header and routes by type to
 * a handler that reads fields in order from a running offset. Responses resolve and remove their
 * callback, while pushed room, channel and private messages and connection changes are broadcast
 * to every registered IChatDelegate through Notify.
 */
using Thrift.Protocol;
using Thrift.Transport;
using System.Collections;
using Playground.Utils;
using Transport = Playground.Transport;

namespace Playground
{
namespace Protocol
{
	public class Chat : Notifier<IChatDelegate>, IProtocol, Transport.IManagerDelegate, Transport.IConnectionDelegate
	{
        /// <summary>
        /// Next request id handed out by SetReqIdxObj; being a ushort, it wraps from 65535 back to
        /// 0.
        /// </summary>
        private ushort		  reqIdx;
        /// <summary>
        /// Maps each outstanding request id, stored as a boxed ushort, to the callback to run when
        /// its response arrives. Handlers look entries up with a ushort key, so the key type must
        /// stay ushort for lookups to match, and a missing entry reads as null.
        /// </summary>
        private Hashtable reqTable = new Hashtable();

        #region Callback_Delegates
        /// <summary>
        /// Callback for RequestToken: receives the server address, the token and the result, and
        /// OnError calls it with null and 0 on failure.
        /// </summary>
        public delegate void ReqChatTokenDel(string server, long token, Error err);
        #endregion

        private Transport.Connection	   mClient;
        /// <summary>
        /// One-shot callback for the pending connection open, set by InitConnection and cleared by
        /// OnOpened after it runs.
        /// </summary>
        private ReqDel	 mConnectDel;
        private Transport.ServiceManager mTransManager;

        /// <summary>
        /// Leaves both the manager and mClient unset; only the other constructor creates the
        /// websocket client that the Request methods send on.
        /// </summary>
        public	Chat() {
            mTransManager = null;
        }

        public Chat(Transport.ServiceManager mgr) {
            mTransManager = mgr;
            // Registration routes token responses and token errors back to OnReceive and OnError.
            mTransManager.Register(this);
            mClient = new Transport.BestWebsocket(false, false);
        }

        public Transport.ServiceManager TransManager
        {
            get { return mTransManager; }
            // Detaches this protocol from the old manager before attaching it to the new one, so
            // it is not registered with both.
            set {
                if (TransManager != null) {
                    mTransManager.Unregister(this);
                }
                mTransManager = value;
                mTransManager.Register(this);
            }
        }

        /// <summary>
        /// Opens the connection first and sends the login frame only from the open callback, so a
        /// request id is taken only once the socket is up; if the open fails the caller's callback
        /// gets that error and no id is used.
        /// </summary>
        public void RequestLogin(string hostname, long gKey, long pKey, string name, ReqDel del = null) 
        {
            InitConnection(hostname, delegate(Error err) {
                if (err == Error.NONE) {
                    ushort reqIdx = SetReqIdxObj(del);
                    byte[] data = ChatSerialize.Login(reqIdx, gKey, pKey, name);
                    mClient.Send(data);
                } else if (del != null) {
                    del(err);
                }
            });
        }

        /// <summary>
        /// Goes through the service manager rather than the websocket; the delegate travels as
        /// callbackArgs and comes back to OnChatToken or OnError.
        /// </summary>
        private void RequestToken(ReqChatTokenDel del = null)
        {
            ReqChatToken req = new ReqChatToken();
            TransManager.Send(CommType.REQ_CHAT_TOKEN, req, del);
        }

        public void RequestLogout(ReqDel del = null) 
        {
            ushort reqIdx = SetReqIdxObj(del);
            byte[] data = ChatSerialize.Logout(reqIdx);
            mClient.Send(data);
        }

        public void RequestRoomJoin(string room, ReqChatPlayersMsgsDel del) 
        {
            ushort reqIdx = SetReqIdxObj(del);
            byte[] data = ChatSerialize.RoomJoin(reqIdx, room);
            mClient.Send(data);
        }

        public void RequestRoomLeave(string room, ReqDel del) 
        {
            ushort reqIdx = SetReqIdxObj(del);
            byte[] data = ChatSerialize.RoomLeave(reqIdx, room);
            mClient.Send(data);
        }

        public void RequestRoomMessages(string room, ReqChatMsgsDel del)
        {
            ushort reqIdx = SetReqIdxObj(del);
            byte[] data = ChatSerialize.GetRoomMessages(reqIdx, room);
            mClient.Send(data);
        }

        public void RequestRoomMembers(string room, ReqChatPlayersDel del)
        {
            ushort reqIdx = SetReqIdxObj(del);
            byte[] data = ChatSerialize.GetRoomMembers(reqIdx, room);
            mClient.Send(data);
        }

        /// <summary>
        /// Room, channel and private message sends take no request id and register no callback, so
        /// no response is ever matched to them.
        /// </summary>
        public void RequestSendRoomMessage(string room, string message, byte[] data, int expires)
        {
            byte[] send = ChatSerialize.RoomMessage(room, message, data, expires);
            mClient.Send(send);
        }

        public void RequestChannelMessages(string channel, ReqChatMsgsDel del)
        {
            ushort reqIdx = SetReqIdxObj(del);
            byte[] data = ChatSerialize.GetChannelMessages(reqIdx, channel);
            mClient.Send(data);
        }

        public void RequestChannelMembers(string channel, ReqChatPlayersDel del)
        {
            ushort reqIdx = SetReqIdxObj(del);
            byte[] data = ChatSerialize.GetChannelMembers(reqIdx, channel);
            mClient.Send(data);
        }

        public void RequestSendChannelMessage(string channel, string message, byte[] data, int expires)
        {
            byte[] send = ChatSerialize.ChannelMessage(channel, message, data, expires);
            mClient.Send(send);
        }

        public void RequestPrivateMessages(ReqChatMsgsDel del)
        {
            ushort reqIdx = SetReqIdxObj(del);
            byte[] data = ChatSerialize.GetPrivateMessages(reqIdx);
            mClient.Send(data);
        }

        /// <summary>
        /// Same as the overload above but limited to messages from one player key; the serializer
        /// takes the key before the request id.
        /// </summary>
        public void RequestPrivateMessages(long from, ReqChatMsgsDel del)
        {
            ushort reqIdx = SetReqIdxObj(del);
            byte[] data = ChatSerialize.GetPrivateMessages(from, reqIdx);
            mClient.Send(data);
        }

        public void RequestSendPrivateMessage(long to, string message, byte[] data, int expires)
        {
            byte[] send = ChatSerialize.PrivateMessage(to, message, data, expires);
            mClient.Send(send);
        }

        /// <summary>
        /// Layout from offset: a 2-byte request id, then a status byte where 1 means success. The
        /// callback is removed before it runs; on success listeners also get OnChatConnected after
        /// the caller's callback, and any other status is reported as ACCOUNT_INVALID_CREDENTIALS.
        /// </summary>
        private void OnHandleLogin(byte[] data, int offset)
        {
            // Offset now points at request ID in byte stream
            ushort reqId = Convert.ToUInt16(data, offset);
            offset+= 2;
            ReqDel del = (ReqDel)reqTable[reqId];
            reqTable.Remove(reqId);

            if (data[offset] == 1) {
                if (del != null) {
                    del(Error.NONE);
                }
                Notify(d => d.OnChatConnected());
            } else if (del != null) {
                del(Error.ACCOUNT_INVALID_CREDENTIALS);
            }
        }

        /// <summary>
        /// Shared by channel and room message history replies: request id, status byte, then the
        /// message list, which is read only when the status is 1.
        /// </summary>
        private void OnHandleNamedMessagesRsp(byte[] data, int offset) {
            ushort reqId = Convert.ToUInt16(data, offset);
            offset+= 2;
            ReqChatMsgsDel del = (ReqChatMsgsDel)reqTable[reqId];
            reqTable.Remove(reqId);
            if (del != null) {
                if (data[offset] == 1) {
                    offset++;
                    ChatMsg[] messages = ChatDeserialize.NamedMessages(data, ref offset);
                    del(messages, Error.NONE);
                } else {
                    del(null, Error.ACCOUNT_INVALID_CREDENTIALS);
                }
            } else {
                UnityEngine.Debug.Log("[ChatProtocol] Null delegate");
            }
        }

        /// <summary>
        /// On success the player list is read before the messages because both readers advance the
        /// same offset, so this order must match the frame.
        /// </summary>
        private void OnHandleRoomJoinRsp(byte[] data, int offset) 
        {
            ushort reqId = Convert.ToUInt16(data, offset);
            offset+= 2;
            ReqChatPlayersMsgsDel del = (ReqChatPlayersMsgsDel)reqTable[reqId];
            reqTable.Remove(reqId);
            if (del != null) {
                if (data[offset] == 1) {
                    offset++;
                    ChatPlayer[] players = ChatDeserialize.Players(data, ref offset);
                    ChatMsg[] messages = ChatDeserialize.NamedMessages(data, ref offset);
                    del(players, messages, Error.NONE);
                } else {
                    del(null, null, Error.ACCOUNT_INVALID_CREDENTIALS);
                }
            } else {
                UnityEngine.Debug.Log("[ChatProtocol] Null delegate");
            }
        }

        /// <summary>
        /// Layout: 2-byte room name length, UTF-8 room name, 8-byte player key, 2-byte name length,
        /// UTF-8 name. For example, with a 4-byte room name starting at offset 22, the name runs
        /// from 24 to 28, the key is at 28 and the name length at 36.
        /// </summary>
        private void OnHandleRoomJoinMsg(byte[] data, int offset) 
        {
            ushort roomNameLen = Convert.ToUInt16(data, offset);
            offset += 2;       

            string room = System.Text.Encoding.UTF8.GetString(data, offset, roomNameLen);
            offset += roomNameLen;

            long pKey = Convert.ToLong(data, offset);
            offset += 8;

            ushort nameLen = Convert.ToUInt16(data, offset);
            offset += 2;       

            string pName = System.Text.Encoding.UTF8.GetString(data, offset, nameLen);
            offset += nameLen;

            Notify(del => del.OnChatEvent(ChatMsgType.ROOM_JOIN, room, pKey, pName));
        }

        /// <summary>
        /// Unlike the other response handlers, a missing callback here is dropped without logging.
        /// </summary>
        private void OnHandleRoomLeaveRsp(byte[] data, int offset)
        {
            ushort reqId = Convert.ToUInt16(data, offset);
            offset+= 2;
            ReqDel del = (ReqDel)reqTable[reqId];
            reqTable.Remove(reqId);
            if (del != null) {
                if (data[offset] == 1) {
                    offset++;
                    del(Error.NONE);
                } else {
                    del(Error.ACCOUNT_INVALID_CREDENTIALS);
                }
            }
        }

        /// <summary>
        /// Same frame layout as OnHandleRoomJoinMsg, reported to listeners as ROOM_LEAVE.
        /// </summary>
        private void OnHandleRoomLeaveMsg(byte[] data, int offset) {
            ushort roomNameLen = Convert.ToUInt16(data, offset);
            offset += 2;       

            string room = System.Text.Encoding.UTF8.GetString(data, offset, roomNameLen);
            offset += roomNameLen;

            long pKey = Convert.ToLong(data, offset);
            offset += 8;

            ushort nameLen = Convert.ToUInt16(data, offset);
            offset += 2;       

            string pName = System.Text.Encoding.UTF8.GetString(data, offset, nameLen);
            Notify(del => del.OnChatEvent(ChatMsgType.ROOM_LEAVE, room, pKey, pName));
        }

        /// <summary>
        /// A room name prefix is followed by one message; NamedMessage gets false for the flag that
        /// private messages take from their leading byte.
        /// </summary>
        private void OnHandleRoomMsg(byte[] data, int offset)
        {
            ushort roomNameLen = Convert.ToUInt16(data, offset);
            offset += 2;    

            string room = System.Text.Encoding.UTF8.GetString(data, offset, roomNameLen);
            offset+= roomNameLen;           

            ChatMsg msg = ChatDeserialize.NamedMessage(data, false, ref offset);
            Notify(del => del.OnChatMessage(ChatMsgType.RM, room, msg));
        }

        private void OnHandleChannelMsg(byte[] data, int offset) 
        {
            ushort channelNameLen = Convert.ToUInt16(data, offset);
            offset += 2;    

            string channel = System.Text.Encoding.UTF8.GetString(data, offset, channelNameLen);
            offset+= channelNameLen;

            ChatMsg msg = ChatDeserialize.NamedMessage(data, false, ref offset);
            Notify(del => del.OnChatMessage(ChatMsgType.CM, channel, msg));

        }

        /// <summary>
        /// Used for both channel and room member replies.
        /// </summary>
        private void OnHandleNamedMembersRsp(byte[] data, int offset) {
            ushort reqId = Convert.ToUInt16(data, offset);
            offset += 2;

            ReqChatPlayersDel del = (ReqChatPlayersDel)reqTable[reqId];
            reqTable.Remove(reqId);
            if (del != null) {
                if (data[offset] == 1) {
                    offset++;
                    ChatPlayer[] players = ChatDeserialize.Players(data, ref offset);
                    del(players, Error.NONE);
                }
                else {
                    del(null, Error.ACCOUNT_INVALID_CREDENTIALS);
                }
            } else {
                UnityEngine.Debug.Log("[ChatProtocol] Null delegate");
            }
        }

        /// <summary>
        /// A leading byte sets the flag given to NamedMessage, with 1 giving true; listeners
        /// receive the message's player name where room and channel events pass a room or channel
        /// name.
        /// </summary>
        private void OnHandlePrivateMsg(byte[] data,  int offset)
        {
            ushort sent = data[offset];
            offset+= 1;

            ChatMsg msg = ChatDeserialize.NamedMessage(data, sent == 1, ref offset);
            Notify(del => del.OnChatMessage(ChatMsgType.PM, msg.Player.Name, msg));
        }

        /// <summary>
        /// Handles both GET_PM and GET_PM_FROM; private lists use their own reader,
        /// PrivateMessages.
        /// </summary>
        private void OnHandlePrivatelMessagesRsp(byte[] data, int offset) {
            ushort reqId = Convert.ToUInt16(data, offset);
            offset+= 2;
            ReqChatMsgsDel del = (ReqChatMsgsDel)reqTable[reqId];
            reqTable.Remove(reqId);
            if (del != null) {
                if (data[offset] == 1) {
                    offset++;
                    ChatMsg[] messages = ChatDeserialize.PrivateMessages(data, ref offset);
                    del(messages, Error.NONE);
                } else {
                    del(null, Error.ACCOUNT_INVALID_CREDENTIALS);
                }
            } else {
                UnityEngine.Debug.Log("[ChatProtocol] Null delegate");
            }
        }

        /// <summary>
        /// Skips a 20-byte header (2-byte length, 2-byte type, 16-byte game hash key) and reads the
        /// 2-byte dispatch type at offset 20, so every handler starts at offset 22.
        /// </summary>
        public void ProcessData(byte[] data) 
        {
            int offset = 0;
            offset+= 2; // msg len
            offset+= 2; //type

            // game hash key
            offset+= 16; 
            ushort type = Convert.ToUInt16(data, offset);
            offset += 2;    

            // The value is tried first as a ChatRspType, a reply to a request, and only otherwise
            // as a ChatMsgType, a server push; a value matching neither is dropped.
            switch((ChatRspType)type) {
                case ChatRspType.LOGIN:
                    OnHandleLogin(data, offset);
                    break;

                case ChatRspType.GET_PM:
                    OnHandlePrivatelMessagesRsp(data, offset);
                    break;

                case ChatRspType.GET_PM_FROM:
                    OnHandlePrivatelMessagesRsp(data, offset);
                    break;

                case ChatRspType.GET_CM:
                    OnHandleNamedMessagesRsp(data, offset);
                    break;

                case ChatRspType.CHANNEL_MEMBERS:
                    OnHandleNamedMembersRsp(data, offset);
                    break;

                case ChatRspType.GET_RM:
                    OnHandleNamedMessagesRsp(data, offset);
                    break;

                case ChatRspType.ROOM_JOIN:
                    OnHandleRoomJoinRsp(data, offset);
                    break;

                case ChatRspType.ROOM_LEAVE:
                    OnHandleRoomLeaveRsp(data, offset);
                    break;

                case ChatRspType.ROOM_MEMBERS:
                    OnHandleNamedMembersRsp(data, offset);
                    break;

                default:
                    switch((ChatMsgType)type) 
                    {
                        case ChatMsgType.PM:
                            OnHandlePrivateMsg(data, offset);
                            break;

                        case ChatMsgType.CM:
                            OnHandleChannelMsg(data, offset);
                            break;

                        case ChatMsgType.RM:
                            OnHandleRoomMsg(data, offset);
                            break;

                        case ChatMsgType.ROOM_JOIN:
                            OnHandleRoomJoinMsg(data, offset);
                            break;

                        case ChatMsgType.ROOM_LEAVE:
                            OnHandleRoomLeaveMsg(data, offset);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs the pending open callback once; clearing it keeps a later open event from invoking
        /// a callback that already ran.
        /// </summary>
        public void OnOpened(Transport.Connection conn, Error err) 
        {
            if (mConnectDel != null) {
                mConnectDel.Invoke(err);
                mConnectDel = null;
            }
        }

        public void OnClosed(Transport.Connection conn, Error err)
        {
            Notify(del => del.OnChatDisconnected(err));
        }

        public void OnError(Transport.Connection conn, Error err) 
        {
            // Listeners are told of the error before the client is closed.
            Notify(del=> del.OnChatError(err));
            if (mClient != null) {
                mClient.Close();
            }
        }

        public void OnData(Transport.Connection conn, byte[] data, Error err) 
        {
            // Only error-free frames are parsed; failed reads are logged and otherwise ignored.
            if (err == Error.NONE) {
                ProcessData(data);
            }
            else {
                UnityEngine.Debug.Log("[ChatProtocol] Tcp socket data returned Error " + err);
            }
        }

        public void Close() 
        {
            if (mClient != null) {
                mClient.Close();
            }
        }

        /// <summary>
        /// Port 6554 and the "ws" scheme are fixed, and only the host comes from the caller.
        /// mConnectDel is set before Open so the callback is in place when OnOpened fires.
        /// </summary>
        private void InitConnection(string server, ReqDel del) 
        { 
            mClient.Address = server;
            mClient.Port 	= 6554;
			mClient.Register(this);
            mConnectDel = del;
            mClient.Open("ws");
        }

        /// <summary>
        /// Stores the callback, which may be null, under the current id and advances the counter
        /// under the table lock, so concurrent callers get distinct ids. The first call returns 0
        /// and leaves reqIdx at 1.
        /// </summary>
        private ushort SetReqIdxObj(object obj)
        {
            ushort retIdx;
            lock(reqTable) {
                retIdx = reqIdx;
                reqTable[reqIdx] = obj;
                reqIdx++;
            }
            return retIdx;
        }
        #region service_manager

        /// <summary>
        /// Only RSP_CHAT_TOKEN is handled: the Thrift compact-encoded body starting at offset is
        /// deserialized and passed to the caller's callback. Any other type returns false.
        /// </summary>
        public bool OnReceive(int type, byte[] data, int offset, object callbackArgs)
        {
			bool ret = true;
            CommType commType = (CommType)type;
            switch(commType) {
                case CommType.RSP_CHAT_TOKEN:
                    TMemoryBuffer tr_req   = new TMemoryBuffer(data, offset);
                    TCompactProtocol tp_req = new TCompactProtocol(tr_req);
                    RspChatToken rsp = TMemoryBuffer.DeSerialize<RspChatToken>(tp_req);
                    OnChatToken(rsp, callbackArgs);
                break;
                default:
                    ret = false;
                break;
            }
            return ret;
        }

		/// <summary>
		/// Ignores types outside this protocol's range; a failed token request reports a null
		/// server and token 0 along with the error.
		/// </summary>
		public void OnError(int type, object cb, Error err) 
		{ 
            if (!IsCommType(type)) {
                return;
            }
            CommType commType = (CommType)type;
			switch (commType) {
				case CommType.REQ_CHAT_TOKEN:
					if (cb != null) {
                        ReqChatTokenDel tokenDel = (ReqChatTokenDel)cb;
						tokenDel(null, 0, err);	
					}
					break;
                default:
                    UnityEngine.Debug.Log("Unhandled ChatProtocol Error: " + (CommType)type);
                break;
			}
        }

        /// <summary>
        /// Chat's service-manager types are 201 through 300.
        /// </summary>
        private static bool IsCommType(int commType)
        {
            return commType >= 201 && commType < 301;
        }

        /// <summary>
        /// cb is the delegate that RequestToken handed to Send; it is cast back to ReqChatTokenDel,
        /// so any other callback type arriving with a token response would throw.
        /// </summary>
        private static void OnChatToken(RspChatToken rsp, object cb)
        {
            if (cb != null) {
                Chat.ReqChatTokenDel tokenDel = (Chat.ReqChatTokenDel)cb;
                tokenDel(rsp.ChatIP, rsp.Token, rsp.Results);
            }
        }
        #endregion

    }
}
}
