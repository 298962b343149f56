/*
 * Provides a TCP transport that frames each message with a two-byte length prefix. Open creates a
 * GameObject whose TcpSocketSGO.Update drains two queues filled on socket callback threads.
 * _dataQueue holds complete payloads, delivered as OnData, and _actionQueue holds deferred
 * notifications and closes. Update also sends a ping once no traffic has been seen for _heartbeat
 * milliseconds. ReceiveCallback runs a two-phase reader, first a header into mHeaderBuffer and
 * then a payload into mReceiverBuffer, and re-arms BeginReceive after every read. _lastSend is
 * updated on sends and receives under the _dataQueue lock and drives the heartbeat.
 */
using UnityEngine;
using System;
using System.Net.Sockets;

using System.Collections;
using System.Collections.Generic;

using Playground.Utils;

namespace Playground {
namespace Transport {
public class TcpSocket : Connection
{
    /// <summary>
    /// Written by ReceiveCallback and emptied by TcpSocketSGO.Update, both under a lock on the
    /// queue itself.
    /// </summary>
    public Queue<byte[]> _dataQueue = new Queue<byte[]>();
    /// <summary>
    /// Lets socket threads defer listener callbacks and Close calls until Update runs them on
    /// Unity's main thread.
    /// </summary>
    public Queue<Action> _actionQueue = new Queue<Action>();

    /// <summary>
    /// Time of the last send or receive; Update compares it with _heartbeat, in milliseconds, to
    /// decide when to ping.
    /// </summary>
    public DateTime _lastSend;
    public int _heartbeat = 2500;

    /// <summary>
    /// Receives the two-byte length prefix, which may arrive over more than one read.
    /// </summary>
    private byte[] mHeaderBuffer = new byte[2];

    Socket mClientSocket;
    /// <summary>
    /// A null value means the reader is in its header phase and a non-null value means payload;
    /// mReceiveAmount counts bytes filled in whichever buffer is current.
    /// </summary>
    byte[] mReceiverBuffer;
    int mReceiveAmount;

    private bool mEnableSSL;
    public bool SSLEnabled
    {
        get { return mEnableSSL; }
    }

    private bool mEnableProfile;
    public bool ProfileEnabled
    {
        get { return mEnableProfile; }
    }

    private class TcpSocketSGO : MonoBehaviour
    {
        public TcpSocket _socket;
        /// <summary>
        /// Each frame, Update delivers all queued payloads, then runs queued actions, then checks
        /// the heartbeat; an exception from one item is logged and draining continues.
        /// </summary>
        void Update() {
            if (_socket != null) {
                double diff = (DateTime.Now - _socket._lastSend).TotalMilliseconds;
                if (_socket._dataQueue.Count > 0) {
                    lock (_socket._dataQueue) {
                        while (_socket._dataQueue.Count > 0) {
                            byte[] data = _socket._dataQueue.Dequeue();
                            try {
                                _socket.Notify(del => { del.OnData(_socket, data, Error.NONE); });
                            }
                            catch (System.Exception ex) {
                                Debug.Log("[TcpSocket.Update] Exception " + ex.Message + "\n" + ex.StackTrace);
                            }
                        }
                    }
                }
                if (_socket._actionQueue.Count > 0) {
                    lock (_socket._actionQueue) {
                        while (_socket._actionQueue.Count > 0) {
                            Action action = _socket._actionQueue.Dequeue();
                            try {
                                action();
                            }
                            catch (System.Exception ex) {
                                Debug.Log("[TcpSocket.Update] Exception2 " + ex.Message);
                            }
                        }
                    }
                }
                // With _heartbeat 2500, if the last activity was 2.6 s ago Update pings, and
                // SendRaw resets _lastSend so the next ping waits another 2.5 s.
                if (diff > _socket._heartbeat) {
                    _socket.Ping();
                }
            }
        }
        public void Release() {

        }
    }

    GameObject mGo;
    public TcpSocket(bool enableSSL = false, bool enableProfile = false)
    {
        mEnableSSL = enableSSL;
        mEnableProfile = enableProfile;
    }   

    public override void Open()
    {
        // Close sets mGo to null, so an Open after a Close creates another GameObject.
        if (null == mGo) {
            mGo = new GameObject("TcpSocketConnection");
            mGo.AddComponent<TcpSocketSGO>();
            TcpSocketSGO sgo = mGo.GetComponent<TcpSocketSGO>();
            sgo._socket = this;
        }
        // Reopening first closes the existing socket, which notifies OnClosed with NONE.
        if (null != mClientSocket) {
            Close();
        }
        mClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        // Starts the heartbeat clock, so no ping is sent before the connection is up.
        _lastSend = DateTime.Now;
        // ConnectedCallback runs on a thread-pool thread when the attempt completes.
        mClientSocket.BeginConnect(Address, Port, new AsyncCallback(ConnectedCallback), null);
    }

    public override void Close() {
        Close(Error.NONE);
    }

    /// <summary>
    /// Acts only while a socket exists, so a repeated Close notifies only once. OnClosed fires on
    /// the caller's thread, which is Update's thread when the call comes from _actionQueue.
    /// </summary>
    public void Close(Error error) {
        if (null != mClientSocket) {
            mGo = null;
            try {
                if (mClientSocket.Connected) {
                    mClientSocket.Shutdown(SocketShutdown.Both);
                    mClientSocket.Close();
                }
            }
            catch (Exception ex) {
                Debug.Log("[TcpSocket.Close] Exception " + ex.Message + "\n" + ex.StackTrace);
            }
            mClientSocket = null;
            Notify(del => { del.OnClosed(this, error); });
        }
    }

    /// <summary>
    /// Frames the payload as a two-byte BitConverter length followed by the data; a 3-byte payload
    /// becomes 03 00 plus the 3 bytes on little-endian hardware. The receiver reads the prefix as
    /// ushort, so lengths up to 65535 round-trip. Nothing is sent when the socket is not connected.
    /// </summary>
    public override void Send(byte[] data, object args = null) {
        if (null != mClientSocket && mClientSocket.Connected) {
            byte[] buf = new byte[data.Length + 2];
            byte[] lenBytes = BitConverter.GetBytes((short)data.Length);
            SocketAsyncEventArgs sendArgs = new SocketAsyncEventArgs();

            Buffer.BlockCopy(lenBytes, 0, buf, 0, 2);
            Buffer.BlockCopy(data, 0, buf, 2, data.Length);

            sendArgs.SetBuffer(buf, 0, buf.Length);
            mClientSocket.SendAsync(sendArgs);
            
            // Locked with _dataQueue, the same lock ReceiveCallback uses when it updates
            // _lastSend.
            lock (_dataQueue) {
                _lastSend = DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Sends bytes without a length prefix; Ping uses it for its bare two-byte frame.
    /// </summary>
    public void SendRaw(byte[] data, object args = null) {
        if (null != mClientSocket && mClientSocket.Connected) {
            SocketAsyncEventArgs sendArgs = new SocketAsyncEventArgs();
            sendArgs.SetBuffer(data, 0, data.Length);
            mClientSocket.SendAsync(sendArgs);

            lock (_dataQueue) {
                _lastSend = DateTime.Now;
            }
        }
    }

    /// <summary>
    /// On failure, listeners receive OnOpened with NET_CONN_FAILED and then OnError, in that order,
    /// through the action queue.
    /// </summary>
    private void ConnectedCallback(System.IAsyncResult ar) {
        var self = this;
        if (mClientSocket.Connected) {
            mClientSocket.EndConnect(ar);
            mReceiveAmount = 0;
            lock (_actionQueue) { 
                _actionQueue.Enqueue(delegate {
                    self.Notify(del => { del.OnOpened(self, Error.NONE); });
                });
            }
            // Starts the header phase and sends an immediate ping.
            mClientSocket.BeginReceive(mHeaderBuffer, 0, mHeaderBuffer.Length, 0, new AsyncCallback(ReceiveCallback), null);
            this.Ping();
        }
        else {
            lock (_actionQueue) {
                _actionQueue.Enqueue(delegate {
                    self.Notify(del => { del.OnOpened(self, Error.NET_CONN_FAILED); });
                });
                _actionQueue.Enqueue(delegate {
                    self.Notify(del => { del.OnError(self, Error.NET_CONN_FAILED); });
                });
            }
        }
    }

    void ReceiveCallback(System.IAsyncResult ar) {
        var self = this;
        int length;

        try {
            // Close nulls mClientSocket, so a receive that completes afterwards ends the callback
            // chain here.
            if(mClientSocket == null) {
                return;
            }

            length = mClientSocket.EndReceive(ar);

            // Zero bytes means the peer closed. OnError is queued before Close, so listeners see
            // the error before OnClosed with NET_CONN_DISCONNECT.
            if (length == 0) {
                Debug.Log("[Playground] Socket connection closed by server.");
                lock (_actionQueue) {
                    _actionQueue.Enqueue(delegate {
                        self.Notify(del => { del.OnError(self, Error.NET_CONN_EXCEPTION); });
                    });
                    _actionQueue.Enqueue(delegate {
                        Close(Error.NET_CONN_DISCONNECT);
                    });
                }
                return;
            }
        }
        catch (Exception e) {
            Debug.Log("[Playground] Socket Exception " + e.Message + "\n" + e.StackTrace);
            lock (_actionQueue) {
                _actionQueue.Enqueue(delegate {
                    self.Notify(del => { del.OnError(self, Error.NET_CONN_EXCEPTION); });
                });
                _actionQueue.Enqueue(delegate {
                    Close(Error.NET_CONN_EXCEPTION);
                });
            }
            return;
        }

        // Incoming data counts as activity too and delays the next ping.
        lock (_dataQueue) {
            _lastSend = DateTime.Now;
        }

        if (length > 0) {
            if (null == mReceiverBuffer) {
                mReceiveAmount += length;
                // The header can arrive split: after a 1-byte read, mReceiveAmount is 1 and the
                // next read fills offset 1 with one byte.
                if(mReceiveAmount < 2) {
                    mClientSocket.BeginReceive(mHeaderBuffer, mReceiveAmount, mHeaderBuffer.Length - mReceiveAmount, 0, new AsyncCallback(ReceiveCallback), null);
                    return;
                }

                // received complete data length
                ushort packetLength = Utils.Convert.ToUInt16(mHeaderBuffer, 0);
                // A zero length prefix, which is what Ping sends, is skipped and the reader waits
                // for the next header.
                if (packetLength == 0) {
                    // invalid packet
                    mReceiveAmount = 0;
                    mClientSocket.BeginReceive(mHeaderBuffer, 0, mHeaderBuffer.Length, 0, new AsyncCallback(ReceiveCallback), null);
                    return;
                }

                // create data buffer and continue...
                mReceiverBuffer = new byte[packetLength];
                // The payload phase counts from zero again.
                mReceiveAmount = 0;
                mClientSocket.BeginReceive(mReceiverBuffer, 0, mReceiverBuffer.Length, 0,  new AsyncCallback(ReceiveCallback), null);
                return;
            }
            else {
                mReceiveAmount += length;
                // With packetLength 300 and reads of 200 then 100, the first pass resumes at
                // offset 200 for 100 bytes and the second enqueues the full buffer.
                if (mReceiveAmount == mReceiverBuffer.Length) {
                    lock (_dataQueue) {
                        _dataQueue.Enqueue(mReceiverBuffer);
                    }
                    // A fresh buffer is allocated per packet because the queued array now belongs
                    // to Update.
                    mReceiverBuffer = null;
                    mReceiveAmount = 0;
                    mClientSocket.BeginReceive(mHeaderBuffer, 0, mHeaderBuffer.Length, 0, new AsyncCallback(ReceiveCallback), null);
                    return;
                }
                else {
                    mClientSocket.BeginReceive(mReceiverBuffer, mReceiveAmount, mReceiverBuffer.Length - mReceiveAmount, 0,  new AsyncCallback(ReceiveCallback), null);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Sends a zero-length frame; SendRaw skips it when not connected.
    /// </summary>
    public void Ping() {
        byte[] b = new byte[2];
        b[0] = 0;
        b[1] = 0;
        this.SendRaw(b);
    }
}
}
}
