/*
 * Client-side handler for player commands (login, logout, profile, name, script requests and
 * messages, group join/leave) and for the bank currency purchase. Each Request method builds a
 * Thrift request struct and passes it to the ServiceManager's Send with a command code and an
 * optional callback delegate. OnReceive decodes incoming bytes with TCompactProtocol. Response
 * types go to a private handler that casts callbackArgs back to the callback type the matching
 * Request method used. Push messages are broadcast to every registered IPlayerDelegate through
 * Notify. OnError reports failures to callbacks for some request types, and a ServiceManager must
 * be attached before any Request call.
 */
using System;
using System.Collections.Generic;
using Playground.Transport;
using Playground.Utils;
using Thrift.Protocol;
using Thrift.Transport;
using UnityEngine;

namespace Playground.Protocol {
    /// <summary>
    /// Acts both as a listener source for player push messages and as the IManagerDelegate that the
    /// ServiceManager offers each received command type and error.
    /// </summary>
    public class Player : Notifier<IPlayerDelegate>, IProtocol, IManagerDelegate {
        #region Notification Delegates
        /// <summary>
        /// Callback shape for the bank purchase reply; the player fields come from the Player in
        /// the response and are null when the response has no Player.
        /// </summary>
        public delegate void ReqPlayerInfoDel(
            InfoPlayer infoPlayer,
            byte[] props,
            byte[] profile,
            List<string> groups,
            List<string> areas,
            Error err);
        /// <summary>
        /// Login callback; a failed login is reported with time -1 and every other value null, both
        /// by OnRspPlayerLogin and by OnError.
        /// </summary>
        public delegate void ReqPlayerLoginDel(
            long time,
            InfoPlayer player,
            byte[] props,
            byte[] playerProfile,
            List<String> groups,
            List<String> areas,
            InfoMailbox mailbox,
            Error err);
        /// <summary>
        /// Script request callback; the server's Type and Data come first, followed by the unpacked
        /// player state and the result code.
        /// </summary>
        public delegate void ReqPlayerRequestDel(
            string type,
            byte[] data,
            InfoPlayer player,
            byte[] props,
            byte[] profile,
            List<string> groups,
            List<string> areas,
            Error err);
        #endregion

        /// <summary>
        /// Null until a manager is supplied; every Request method dereferences it, so calling one
        /// before a manager is set throws.
        /// </summary>
        private ServiceManager mTransManager;
        /// <summary>
        /// Leaves the object unregistered; set TransManager before sending or receiving anything.
        /// </summary>
        public Player() {
            mTransManager = null;
        }
        /// <summary>
        /// Registers immediately, so mgr must not be null.
        /// </summary>
        public Player(ServiceManager mgr) {
            mTransManager = mgr;
            mTransManager.Register(this);
        }

        public ServiceManager TransManager {
            get {
                return mTransManager;
            }
            // Unregisters from the current manager before switching, so the instance is never left
            // registered with two managers; value must not be null because Register is called on
            // it.
            set {
                if (TransManager != null) {
                    mTransManager.Unregister(this);
                }
                mTransManager = value;
                mTransManager.Register(this);
            }
        }

        /// <summary>
        /// The reply is handled in OnRspPlayerLogin, which passes del the server time, the player
        /// state and the mailbox.
        /// </summary>
        public void RequestLogin(long gKey, long pKey, string token, ReqPlayerLoginDel del = null) {
            var req = new ReqPlayerLogin(gKey, pKey, token);

            // NOTE: necessary if connecting to possibly old game engine
            req.Timezone = GetTimeZone();
            TransManager.Send((int)CommType.REQ_PLAYER_LOGIN, req, del);
        }
        /// <summary>
        /// No logout case exists in OnReceive or OnError, so del is only invoked if the
        /// ServiceManager calls it itself.
        /// </summary>
        public void RequestLogout(string token, ReqDel del = null) {
            var req = new ReqPlayerLogout(token);
            TransManager.Send((int)CommType.REQ_PLAYER_LOGOUT, req, del);
        }
        /// <summary>
        /// Sent under the bank command code; IsCommType admits that code on its own so the reply
        /// still reaches this handler.
        /// </summary>
        public void RequestPurchase(string item, string payload, ReqPlayerInfoDel del = null) {
            var req = new ReqBankPurchaseCurrency(item, payload);
            TransManager.Send((int)CommType.REQ_BANK_PURCHASE_CURRENCY, req, del);
        }
        public void RequestProfile(long pKey, ReqByteDel del = null) {
            // Type is left unset here, unlike the overload below; both use the same command code
            // and reply path.
            var req = new ReqPlayerProfile();
            req.PKey = pKey;
            TransManager.Send((int)CommType.REQ_PLAYER_PROFILE, req, del);
        }
        /// <summary>
        /// This overload shares a command code with the one above.
        /// </summary>
        public void RequestProfile(long pKey, string type, ReqByteDel del = null) {
            var req = new ReqPlayerProfile();
            // Type narrows which profile data is requested; the reply still arrives as raw bytes
            // through ReqByteDel.
            req.Type = type;
            req.PKey = pKey;

            TransManager.Send((int)CommType.REQ_PLAYER_PROFILE, req, del);
        }
        public void RequestSetName(string name, ReqStringDel del = null) {
            var req = new ReqPlayerNameSet(name);
            TransManager.Send((int)CommType.REQ_PLAYER_NAME_SET, req, del);
        }
        /// <summary>
        /// Sends only the type string; the overload below also attaches a payload.
        /// </summary>
        public void RequestScriptRequest(string type, ReqPlayerRequestDel del = null) {
            var req = new ReqPlayerRequest(type);
            TransManager.Send((int)CommType.REQ_PLAYER_REQUEST, req, del);
        }
        public void RequestScriptRequest(string type, byte[] data, ReqPlayerRequestDel del = null) {
            var req = new ReqPlayerRequest(type);
            req.Data = data;

            TransManager.Send((int)CommType.REQ_PLAYER_REQUEST, req, del);
        }
        /// <summary>
        /// Fire-and-forget: no callback is passed to Send and there is no reply case for it in
        /// OnReceive.
        /// </summary>
        public void RequestScriptMessage (string type, byte[] data = null) {
            ReqPlayerMessage req = new ReqPlayerMessage(type);
            req.Data = data;

            TransManager.Send((int)CommType.REQ_PLAYER_MESSAGE, req);
        }

        /// <summary>
        /// del is required here, unlike most Request methods; the reply carries the group name, the
        /// player and any returned data.
        /// </summary>
        public void RequestGroupJoin(string name, byte[] args, ReqPlayerDataDel del) {
            ReqPlayerGroupJoin req = new ReqPlayerGroupJoin();
            req.Name = name;
            req.Data = args;
            TransManager.Send((int)CommType.REQ_PLAYER_GROUP_JOIN, req, del);
        }

        /// <summary>
        /// Mirrors RequestGroupJoin with its own command code and reply type.
        /// </summary>
        public void RequestGroupLeave(string name, byte[] args, ReqPlayerDataDel del) {
            ReqPlayerGroupLeave req = new ReqPlayerGroupLeave();
            req.Name = name;
            req.Data = args;
            TransManager.Send((int)CommType.REQ_PLAYER_GROUP_LEAVE, req, del);
        }

        //
        // Delegate Implementation
        //
        public bool OnReceive(int type, byte[] data, int offset, object callbackArgs) {
            // Returning false for types outside this protocol's range lets other handlers
            // registered on the same manager claim them.
            if (!IsCommType(type)) {
                return false;
            }
            
            // Reads from offset onward, so any bytes before offset in the shared buffer are
            // skipped.
            TMemoryBuffer trans = new TMemoryBuffer(data, offset);
            var prot = new TCompactProtocol(trans);

            // Stays true unless the switch falls to default, which is the case for in-range types
            // that have no reply or message case.
            bool handled = true;
            switch ((CommType) type) {
                case CommType.RSP_PLAYER_LOGIN:
                    var rspPlayerLogin = TMemoryBuffer.DeSerialize<RspPlayerLogin>(prot);
                    OnRspPlayerLogin(rspPlayerLogin, callbackArgs);
                    break;
                case CommType.RSP_PLAYER_PROFILE:
                    var rspPlayerProfile = TMemoryBuffer.DeSerialize<RspPlayerProfile>(prot);
                    OnRspPlayerProfile(rspPlayerProfile, callbackArgs);
                    break;
                case CommType.RSP_PLAYER_REQUEST:
                    var rspPlayerRequest = TMemoryBuffer.DeSerialize<RspPlayerRequest>(prot);
                    OnRspPlayerRequest(rspPlayerRequest, callbackArgs);
                    break;
                case CommType.RSP_PLAYER_NAME_SET:
                    var rspPlayerName = TMemoryBuffer.DeSerialize<RspPlayerNameSet>(prot);
                    OnRspPlayerNameSet(rspPlayerName, callbackArgs);
                    break;
                case CommType.RSP_PLAYER_GROUP_JOIN:
                    var rspPlayerJoin = TMemoryBuffer.DeSerialize<RspPlayerGroupJoin>(prot);
                    OnRspPlayerGroupJoin(rspPlayerJoin, callbackArgs);
                    break;
                case CommType.RSP_PLAYER_GROUP_LEAVE:
                    var rspPlayerLeave = TMemoryBuffer.DeSerialize<RspPlayerGroupLeave>(prot);
                    OnRspPlayerGroupLeave(rspPlayerLeave, callbackArgs);
                    break;
                // The update message is decoded from the PLAYER_MSG_START code, not from a
                // separately named update code.
                case CommType.PLAYER_MSG_START:
                    var msgPlayerUpdate = TMemoryBuffer.DeSerialize<MsgPlayerUpdate>(prot);
                    OnMsgPlayerUpdate(msgPlayerUpdate);
                    break;
                case CommType.MSG_PLAYER_RESET:
                    var msgPlayerReset = TMemoryBuffer.DeSerialize<MsgPlayerReset>(prot);
                    OnMsgPlayerReset(msgPlayerReset);
                    break;
                case CommType.MSG_PLAYER_DISPATCH:
                    var msgPlayerDispatch = TMemoryBuffer.DeSerialize<MsgPlayerDispatch>(prot);
                    OnMsgPlayerDispatch(msgPlayerDispatch);
                    break;
                case CommType.MSG_PLAYER_TERMINATE:
                    var msgPlayerTerminate = TMemoryBuffer.DeSerialize<MsgPlayerTerminate>(prot);
                    OnMsgPlayerTerminate(msgPlayerTerminate);
                    break;
                case CommType.MSG_PLAYER_GROUP_JOINED:
                    var msgJoined = TMemoryBuffer.DeSerialize<MsgPlayerGroupJoined>(prot);
                    OnMsgPlayerGroupJoined(msgJoined);
                    break;
                case CommType.MSG_PLAYER_GROUP_LEFT:
                    var msgLeft = TMemoryBuffer.DeSerialize<MsgPlayerGroupLeft>(prot);
                    OnMsgPlayerGroupLeft(msgLeft);
                    break;
                case CommType.RSP_BANK_PURCHASE_CURRENCY:
                    var msgPurchaseSuccess = TMemoryBuffer.DeSerialize<RspBankPurchaseCurrency>(prot);
                    OnRspBankPurchaseCurrency(msgPurchaseSuccess, callbackArgs);
                    break;
                default:
                    handled = false;
                    break;
            }

            return handled;
        }

        /// <summary>
        /// Only login, profile and script request failures reach a callback; errors for other
        /// in-range types are logged and their callbacks are not invoked.
        /// </summary>
        public void OnError(int type, object cb, Error err) {
            if (!IsCommType(type)) {
                return;
            }
            
            switch ((CommType)type) {
                case CommType.REQ_PLAYER_LOGIN:
                    if (cb != null) {
                        var cbLogin = (ReqPlayerLoginDel)cb;
                        cbLogin(-1, null, null, null, null, null, null, err);
                    }
                    break;
                case CommType.REQ_PLAYER_PROFILE:
                    if (cb != null) {
                        var cbProfile = (ReqByteDel)cb;
                        cbProfile(null, err);
                    }
                    break;
                case CommType.REQ_PLAYER_REQUEST:
                    if (cb != null) {
                        var cbRequest = (ReqPlayerRequestDel)cb;
                        // The empty string for type keeps the failure call shape the same as a
                        // normal reply.
                        cbRequest(string.Empty, null, null, null, null, null, null, err);
                    }
                    break;
                default:
                    Debug.Log("Unhandled PlayerProtocol Error: " + (CommType)type);
                    break;
            }
        }

        /// <summary>
        /// Example: 101 and 199 are accepted, 100 falls in the Sys range and is rejected, and the
        /// bank purchase reply code is accepted by the explicit equality check.
        /// </summary>
        private static bool IsCommType(int commType) {
            // NOTE: commTypes grouped by functional area:
            // Player Protocol: 101-200
            // EconBank Protocol: 901-902
            return (commType > 100 && commType < 200) || commType == (int)CommType.RSP_BANK_PURCHASE_CURRENCY;
        }

        /// <summary>
        /// Any non-NONE result replaces the whole reply with the failure shape (time -1, nulls). On
        /// success each player field is guarded separately because Player itself may be null, while
        /// Mailbox is passed through unchecked.
        /// </summary>
        private static void OnRspPlayerLogin(RspPlayerLogin rsp, object cb) {
            if (cb != null) {
                var cbLogin = (ReqPlayerLoginDel)cb;
                if ((Error)rsp.Results != Error.NONE) {
                    cbLogin((Int64)(-1), null, null, null, null, null, null, (Error)rsp.Results);
                } else {
                    cbLogin(rsp.Time,
                        rsp.Player != null ? rsp.Player.Base : null,
                            rsp.Player != null ? rsp.Player.Props : null,
                        rsp.Player != null ? rsp.Player.Profile : null,
                        rsp.Player != null ? rsp.Player.Groups : null,
                        rsp.Player != null ? rsp.Player.Areas : null,
                            rsp.Mailbox,
                            Error.NONE);
                }
            }
        }

        /// <summary>
        /// No success/failure branch: the player fields and the result code are always passed
        /// together, so callers must check the Error themselves.
        /// </summary>
        private static void OnRspBankPurchaseCurrency(RspBankPurchaseCurrency rsp, object cb) {
            if (cb != null) {
                var cbProfile = (ReqPlayerInfoDel)cb;
                cbProfile(rsp.Player != null ? rsp.Player.Base : null,
                    rsp.Player != null ? rsp.Player.Props : null,
                        rsp.Player != null ? rsp.Player.Profile : null,
                        rsp.Player != null ? rsp.Player.Groups : null,
                        rsp.Player != null ? rsp.Player.Areas : null,
                        rsp.Results);
            }
        }

        /// <summary>
        /// Same unpacking as the purchase reply, with the server's Type and Data prepended.
        /// </summary>
        private static void OnRspPlayerRequest(RspPlayerRequest rsp, object cb) {
            if (cb != null) {
                var cbRequest = (ReqPlayerRequestDel)cb;
                cbRequest(rsp.Type, rsp.Data,
                    rsp.Player != null ? rsp.Player.Base : null,
                        rsp.Player != null ? rsp.Player.Props : null,
                        rsp.Player != null ? rsp.Player.Profile : null,
                        rsp.Player != null ? rsp.Player.Groups : null,
                        rsp.Player != null ? rsp.Player.Areas : null,
                        rsp.Results);
            }
        }
        private static void OnRspPlayerNameSet(RspPlayerNameSet rsp, object cb) {
            if (cb != null) {
                var cbRequest = (ReqStringDel)cb;
                cbRequest(rsp.Name, rsp.Results);
            }
        }

        /// <summary>
        /// Passes Data and Results straight through; a null Data reaches the callback as null.
        /// </summary>
        private static void OnRspPlayerProfile(RspPlayerProfile rsp, object cb) {
            if (cb != null) {
                var cbRequest = (ReqByteDel)cb;
                cbRequest(rsp.Data != null ? rsp.Data : null, rsp.Results);
            }
        }

        /// <summary>
        /// Passes the reply's Player object whole rather than unpacking its fields.
        /// </summary>
        private static void OnRspPlayerGroupJoin(RspPlayerGroupJoin rsp, object cb) {
            if (cb != null) {
                var cbRequest = (ReqPlayerDataDel)cb;
                cbRequest(rsp.Name, rsp.Player, rsp.Data, rsp.Results);
            }
        }

        private static void OnRspPlayerGroupLeave(RspPlayerGroupLeave rsp, object cb) {
            if (cb != null) {
                var cbRequest = (ReqPlayerDataDel)cb;
                cbRequest(rsp.Name, rsp.Player, rsp.Data, rsp.Results);
            }
        }
        /// <summary>
        /// Server-pushed, so no callback is involved; every listener registered through Notifier
        /// receives the unpacked player state.
        /// </summary>
        private void OnMsgPlayerUpdate(MsgPlayerUpdate msg) {
            Notify(
                delegate(IPlayerDelegate d) {
                    d.OnPlayerUpdate(
                        msg.Player.Base,
                        msg.Player.Props,
                        msg.Player.Profile,
                        msg.Player.Groups,
                        msg.Player.Areas);
                });
        }
        /// <summary>
        /// Same fields as an update, but delivered to OnPlayerReset so listeners can treat it as a
        /// replacement of their state.
        /// </summary>
        private void OnMsgPlayerReset(MsgPlayerReset msg) {
            Notify(
                delegate(IPlayerDelegate d) {
                    d.OnPlayerReset(
                        msg.Player.Base,
                        msg.Player.Props,
                        msg.Player.Profile,
                        msg.Player.Groups,
                        msg.Player.Areas);
                });
        }
        /// <summary>
        /// Only the termination reason is forwarded.
        /// </summary>
        private void OnMsgPlayerTerminate(MsgPlayerTerminate msg) {
            Notify(
                delegate(IPlayerDelegate d) {
                    d.OnPlayerTerminate(msg.Reason);
                });
        }

        /// <summary>
        /// Broadcasts the group name and PKey carried by the message.
        /// </summary>
        private void OnMsgPlayerGroupLeft(MsgPlayerGroupLeft msg) {
            Notify(
                delegate(IPlayerDelegate d) {
                    d.OnPlayerGroupLeft(
                        msg.Name,
                        msg.PKey,
                        msg.Name);
                });
        }
        private void OnMsgPlayerGroupJoined(MsgPlayerGroupJoined msg) {
            Notify(
                delegate(IPlayerDelegate d) {
                    d.OnPlayerGroupJoined(
                        msg.Name,
                        msg.PKey,
                        msg.Name);
                });
        }

        /// <summary>
        /// Takes the local zone's current UTC offset and returns the Id of the first system zone
        /// whose base offset equals it, or "UTC" if none matches. The result depends on the order
        /// GetSystemTimeZones returns; for a +01:00 offset it is the first listed zone with a
        /// +01:00 base.
        /// </summary>
        private static string GetTimeZone() {
            TimeSpan offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.UtcNow);

            var zoneInfo = TimeZoneInfo.GetSystemTimeZones();
            var enumerator = zoneInfo.GetEnumerator();
            var tZone = "UTC";
            while (enumerator.MoveNext()) {
                if (enumerator.Current.BaseUtcOffset == offset) {
                    tZone = enumerator.Current.Id;
                    break;
                }
            }

            return tZone;
        }

        /// <summary>
        /// Unlike the other message handlers this one is internal, so code elsewhere in the
        /// assembly can trigger a dispatch broadcast directly.
        /// </summary>
        internal void OnMsgPlayerDispatch(MsgPlayerDispatch msg) {
            Notify(
                delegate (IPlayerDelegate d) {
                   d.OnPlayerDispatch(msg.Type, msg.Data);
                });
        }
    }
}
