using UnityEngine;
using Playground.Utils;
using WebSocketSharp;

using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Playground {
namespace Transport {

public class SharpWebsocket : Connection
{
    private bool mEnableSSL = false;

    private WebSocket mWebSocket;

    /// <summary>
    /// Set by Close before closing, so OnClose can tell a local close from one caused by the server
    /// or the network.
    /// </summary>
    private bool manualClose;

    private Thread mThread;

    /// <summary>
    /// Address and Port start with these defaults; set the properties before Open to connect
    /// elsewhere.
    /// </summary>
    public SharpWebsocket(bool enabledSSL = false, bool enableProfile = false)
    {
        mEnableSSL = enabledSSL;

        this.Address = "localhost";
        this.Port = 8089;
    }

    public override void Open()
    {
        Open("fe/game");
    }

    public override void Open(string endpoint) {
        if (null == mWebSocket) {
            string prefix = string.Empty;
            prefix += (mEnableSSL ? "wss://" : "ws://");
            string url = prefix + Address + ":" + Port + "/" + endpoint;
            // Reset for each new session, so its close counts as remote unless Close is called.
            manualClose = false;
            OpenWebSocket(url);
        }
        else {
            Notify(del => { del.OnOpened(this, Error.NET_CONN_ALREADY_OPENED); });
        }
    }

    public override void Close()
    {
        // Send and KeepAlive take the same lock, so clearing mWebSocket cannot interleave with a
        // send or a ping.
        lock (this) {
            if (null != mWebSocket) {
                manualClose = true;
                mWebSocket.Close(WebSocketSharp.CloseStatusCode.Normal);
                // Nulling the field lets a later Open build a new socket and makes KeepAlive's
                // loop exit at its next check.
                mWebSocket = null;
            }
        }
    }

    public override void Send(byte[] data, object args = null) {
        lock (this) {
            mWebSocket.Send(data);
        }
    }

    /// <summary>
    /// Runs on mThread. It wakes every 10 seconds and pings under the lock while mWebSocket is
    /// non-null, and returns once it finds null (after Close or OnClose).
    /// </summary>
    public void KeepAlive() {
        bool iOpened = true;
        while (iOpened) {
            Thread.Sleep(10000);
            lock (this) {
                iOpened = null != this.mWebSocket;
                if (iOpened) {
                    this.mWebSocket.Ping();
                }
            }
        }
    }

    private void OnOpen(System.Object sender, EventArgs e) {
        Debug.Log("[Playground.Transport.SharpWebsocket] Socket Opened");
        ThreadQueue.QueueOnMainThread(delegate {
            Notify(del => { del.OnOpened(this, Error.NONE); });
        });

        // Each successful open starts its own keep-alive thread.
        mThread = new Thread(this.KeepAlive);
        mThread.Start();
    }

    private void OnClose(System.Object sender, CloseEventArgs e) {
        Debug.Log("[Playground.Transport.SharpWebsocket] Socket Closed");
        // Clears mWebSocket only if it still refers to the socket that raised this event, so a
        // late close from an old socket cannot clear a newer one.
        Interlocked.CompareExchange(ref mWebSocket, null, sender as WebSocket);

        // An unclean close gives NET_GENERIC, and a clean close requested by Close gives NONE. A
        // clean close not requested locally gives NET_CONN_DISCONNECT with code Normal (1000) and
        // NET_CONN_EXCEPTION otherwise; for example, a server close with 1001 gives
        // NET_CONN_EXCEPTION.
        var err = Error.NONE;
        if (!e.WasClean) {
            err = Error.NET_GENERIC;
        }
        else if (!manualClose) {
            err = e.Code == (ushort)CloseStatusCode.Normal ? Error.NET_CONN_DISCONNECT : Error.NET_CONN_EXCEPTION;
        }
        ThreadQueue.QueueOnMainThread(delegate {
            Notify(del => { del.OnClosed(this, err); });
        });
    }

    private void OnMessage(System.Object sender, MessageEventArgs e) {
        // A text frame is passed on as the string's raw UTF-16 code units, two bytes per char;
        // "AB" becomes four bytes, 41 00 42 00 on little-endian hardware.
        if(e.IsText) {
            byte[] buff = new byte[e.Data.Length * 2];
            Buffer.BlockCopy(e.Data.ToCharArray(), 0, buff, 0, buff.Length);

            ThreadQueue.QueueOnMainThread(delegate {
                Notify(del => { del.OnData(this, buff, Error.NONE); });
            });
        } else {
            this.OnBinary(sender, e);
        }
    }

    private void OnBinary(System.Object sender, MessageEventArgs e) {
        try {
            ThreadQueue.QueueOnMainThread(delegate {
                Notify(del => { del.OnData(this, e.RawData, Error.NONE); });
            });
        }
        catch (Exception ex) {
            Debug.Log("[Playground] Failed callback OnBinary: " + ex.Message + "\n" + ex.StackTrace);
        }
    }

    private void OnError(System.Object sender, ErrorEventArgs e) {
        // Exceptions that are not SocketException stay NET_UNKNOWN. Otherwise, for example,
        // ConnectionRefused gives NET_CONN_FAILED, HostNotFound gives NET_NO_CONN, and TimedOut
        // falls to NET_GENERIC.
        Error err = Error.NET_UNKNOWN;
        var se = e.Exception as System.Net.Sockets.SocketException;
        if (se != null) {
            switch (se.SocketErrorCode) {
                case System.Net.Sockets.SocketError.ConnectionAborted:
                case System.Net.Sockets.SocketError.ConnectionReset:
                case System.Net.Sockets.SocketError.ConnectionRefused:
                    err = Error.NET_CONN_FAILED;
                    break;
                case System.Net.Sockets.SocketError.NetworkDown:
                case System.Net.Sockets.SocketError.NetworkUnreachable:
                case System.Net.Sockets.SocketError.NetworkReset:
                case System.Net.Sockets.SocketError.HostUnreachable:
                case System.Net.Sockets.SocketError.HostNotFound:
                    err = Error.NET_NO_CONN;
                    break;
                default:
                    err = Error.NET_GENERIC;
                    break;
            }
        }
        ThreadQueue.QueueOnMainThread(delegate {
            Notify(del => { del.OnError(this, err); });
        });
    }

    private void OpenWebSocket(string address) {
        mWebSocket = new WebSocket(address);
        // WebSocketSharp's WaitTime bounds how long the library waits for ping and close
        // responses.
        mWebSocket.WaitTime = TimeSpan.FromSeconds(1);
        // The handlers are attached before ConnectAsync, so the first open or error of this
        // attempt is not missed.
        mWebSocket.OnOpen += OnOpen;
        mWebSocket.OnMessage += OnMessage;
        mWebSocket.OnClose += OnClose;
        mWebSocket.OnError += OnError;
        mWebSocket.ConnectAsync();
    }
}
}
}
