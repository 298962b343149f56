/*
 * Handles system commands in the 1–100 code range: a server info request that returns a version
 * string and a clock sync that returns a time delta. Requests are sent through the attached
 * ServiceManager together with a callback. Matching replies are decoded with TCompactProtocol and
 * handed back to that callback. A pushed MSG_SYS_ERROR is broadcast to every registered
 * ISysDelegate. A manager must be set before sending, as in Player.
 */
using Playground.Transport;
using Playground.Utils;
using Thrift.Protocol;
using Thrift.Transport;
using UnityEngine;

namespace Playground.Protocol {
    /// <summary>
    /// Same registration and dispatch pattern as Player, for the system command range.
    /// </summary>
    public class Sys : Notifier<ISysDelegate>, IProtocol, IManagerDelegate {
        private ServiceManager mTransManager;
        public Sys() {
            mTransManager = null;
        }
        public Sys(ServiceManager mgr) {
            mTransManager = mgr;
            mTransManager.Register(this);
        }

        /// <summary>
        /// The reply's Vsn string and result code are passed to del in OnRequestSysInfo.
        /// </summary>
        public void RequestSysInfo(ReqStringDel del) {
            ReqSysInfo req = new ReqSysInfo();
            TransManager.Send((int)CommType.REQ_SYS_INFO, req, del);
        }
        /// <summary>
        /// time is sent to the server; the reply gives del a delta rather than an absolute time.
        /// </summary>
        public void RequestSysClockSync(long time, ReqLongDel del) {
            ReqSysClockSync req = new ReqSysClockSync(time);
            TransManager.Send((int)CommType.REQ_SYS_CLOCK_SYNC, req, del);
        }

        public ServiceManager TransManager {
            get {
                return mTransManager;
            }
            set {
                if (TransManager != null) {
                    mTransManager.Unregister(this);
                }
                mTransManager = value;
                mTransManager.Register(this);
            }
        }

        /// <summary>
        /// Returns false outside 1–100 so the manager can offer the type to another protocol.
        /// </summary>
        public bool OnReceive(int type, byte[] data, int offset, object callbackArgs) {
            if (!IsCommType(type)) {
                return false;
            }
            TMemoryBuffer trans = new TMemoryBuffer(data, offset);
            var prot = new TCompactProtocol(trans);

            bool handled = true;
            switch ((CommType) type) {
                case CommType.RSP_SYS_INFO:
                    var rspInfo = TMemoryBuffer.DeSerialize<RspSysInfo>(prot);
                    OnRequestSysInfo(rspInfo, callbackArgs);
                    break;
                case CommType.RSP_SYS_CLOCK_SYNC:
                    var rspSync = TMemoryBuffer.DeSerialize<RspSysClockSync>(prot);
                    OnRequestSysClockSync(rspSync, callbackArgs);
                    break;
                case CommType.MSG_SYS_ERROR:
                    var msgErr = TMemoryBuffer.DeSerialize<MsgSysError>(prot);
                    OnMsgError(msgErr);
                    break;
                default:
                    handled = false;
                    break;
            }
            return handled;
        }

        /// <summary>
        /// On failure, info callbacks receive null and clock sync callbacks receive 0, each
        /// alongside err.
        /// </summary>
        public void OnError(int type, object cb, Error err) {
            if (!IsCommType(type)) {
                return;
            }
            
            switch ((CommType)type) {
                case CommType.REQ_SYS_INFO:
                    if (cb != null) {
                        var cbValue = (ReqStringDel)cb;
                        cbValue(null, err);
                    }
                    break;
                case CommType.REQ_SYS_CLOCK_SYNC:
                    if (cb != null) {
                        var cbValue = (ReqLongDel)cb;
                        cbValue(0, err);
                    }
                    break;
                default:
                    Debug.Log("Unhandled SysProtocol Error: " + (CommType)type);
                    break;
            }
        }

        /// <summary>
        /// Example: 1 and 100 are accepted, 0 and 101 are not; 101 is the first code Player
        /// accepts.
        /// </summary>
        private static bool IsCommType (int commType) {
            // NOTE: commTypes grouped by functional area:
            // Sys Protocol: 1-100
            return commType >= 1 && commType < 101;
        }

        private void OnRequestSysInfo(RspSysInfo rsp, object cb) {
            if (cb != null) {
                var cbValue = (ReqStringDel)cb;
                cbValue(rsp.Vsn, rsp.Results);
            }
        }

        private void OnMsgError(MsgSysError msg) {
            Notify(delegate(ISysDelegate d) {
                d.OnSysError(msg.Data, msg.Results); 
            });
        }
        /// <summary>
        /// Always reports Error.NONE with the delta and does not read the reply's result code.
        /// </summary>
        private void OnRequestSysClockSync(RspSysClockSync rsp, object cb) {
            if (cb != null) {
                var cbValue = (ReqLongDel)cb;
                cbValue(rsp.Delta, Error.NONE);
            }

        }
    }
}
