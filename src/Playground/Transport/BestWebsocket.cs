using System.Net.Sockets;
using BestHTTP.WebSocket.Extensions;
using Playground.Utils;
using System;
using UnityEngine;

namespace Playground.Transport {
    public class BestWebsocket : Connection {
        private bool mEnableSSL;
        private bool mEnableProfile;
        private BestHTTP.WebSocket.WebSocket mWebSocket;
        /// <summary>
        /// Sets process-wide HTTPManager flags (caching off, keep-alive on) and defaults to
        /// localhost:8089 until Address and Port are changed.
        /// </summary>
        public BestWebsocket(bool enabledSSL = false, bool enableProfile = false) : base() {
            mEnableSSL = enabledSSL;
            mEnableProfile = enableProfile;

            BestHTTP.HTTPManager.IsCachingDisabled = true;
            BestHTTP.HTTPManager.KeepAliveDefaultValue = true;

            Address = "localhost";
            Port = 8089;
        }

        override public void Open() {
            Open("fe/game");
        }

        override public void Open(string endpoint) {
            if (mWebSocket == null) {
                string address = string.Empty;
                address += (mEnableSSL ? "wss://" : "ws://") + Address;
                address += ":" + Port + "/" + endpoint;

                OpenWebSocket(address);
            } else {
                Notify(delegate (IConnectionDelegate del) {
                    del.OnOpened(this, Error.NET_CONN_ALREADY_OPENED);
                });
            }
        }
        /// <summary>
        /// Send assumes an open socket and throws if called before Open or after Close. Close does
        /// nothing when no socket is held.
        /// </summary>
        override public void Close() {
            if (mWebSocket == null) {
                return;
            }
            // Handlers are detached and the field cleared so a later Open builds a fresh socket
            // with its own subscriptions.
            mWebSocket.Close();
            mWebSocket.OnOpen -= OnOpen;
            mWebSocket.OnMessage -= OnMessage;
            mWebSocket.OnBinary -= OnBinary;
            mWebSocket.OnClosed -= OnClosed;
            mWebSocket.OnError -= OnError;
            mWebSocket.StartPingThread = false;
            mWebSocket = null;
        }

        override public void Send(byte[] data, object args = null) {
            mWebSocket.Send(data);
        }

        /// <summary>
        /// In profile mode the socket is built with an empty string and "profile" as extra
        /// constructor arguments; otherwise only the URI is given.
        /// </summary>
        private void OpenWebSocket(string address) {
            mWebSocket = mEnableProfile ?
                new BestHTTP.WebSocket.WebSocket(new System.Uri(address),
                    String.Empty, "profile") :
                new BestHTTP.WebSocket.WebSocket(new System.Uri(address));

            mWebSocket.OnOpen += OnOpen;
            mWebSocket.OnMessage += OnMessage;
            mWebSocket.OnBinary += OnBinary;
            mWebSocket.OnClosed += OnClosed;
            mWebSocket.OnError += OnError;

            mWebSocket.Open();
            // Pinging is switched on after Open is called, with a frequency value of 10000.
            mWebSocket.StartPingThread = true;
            mWebSocket.PingFrequency = 10000;
        }

        //
        // Protocols
        //
        void OnOpen(BestHTTP.WebSocket.WebSocket ws) {
            Notify(delegate (IConnectionDelegate del) {
                del.OnOpened(this, Error.NONE);
            });
        }
        /// <summary>
        /// The field is cleared only when the event comes from the current socket, so a late event
        /// from an older socket cannot drop a newer one. A request exception turns the close into
        /// an error report instead.
        /// </summary>
        void OnClosed(BestHTTP.WebSocket.WebSocket ws, UInt16 code, string message) {
            if (ws == mWebSocket) {
                mWebSocket = null;
            }
            if (ws.InternalRequest.Exception != null) {
                OnError(ws, ws.InternalRequest.Exception.InnerException);
                return;
            }

            // NOTE: 1000 is code for normal, 0 is error print.
            var err = (code == 1000 || code == 0) ? Error.NONE : Error.NET_CONN_FAILED;

            Notify(delegate (IConnectionDelegate del) {
                del.OnClosed(this, err);
            });
        }
        /// <summary>
        /// Each char is copied as two bytes, so "hi" becomes a 4-byte array that listeners receive
        /// the same way as binary data.
        /// </summary>
        void OnMessage(BestHTTP.WebSocket.WebSocket ws, string message) {
            // Note that this should not need do anything
            // since we indiciate profile does not use text frames
            byte[] data = new byte[message.Length * sizeof(char)];
            Buffer.BlockCopy(message.ToCharArray(), 0, data, 0, data.Length);

            Notify(delegate (IConnectionDelegate del) {
                del.OnData(this, data, Error.NONE);
            });
        }
        void OnBinary(BestHTTP.WebSocket.WebSocket ws, byte[] data) {
            // Exceptions thrown by listeners are caught and logged here, so they do not propagate
            // back into the socket library's event call.
            try {
                Notify(delegate (IConnectionDelegate del) {
                    del.OnData(this, data, Error.NONE);
                });
            } catch (Exception ex) {
                Debug.LogWarning("[Playground] Failed callback OnBinary: " + ex.Message + "\n" +
                    ex.StackTrace);
            }
        }
        /// <summary>
        /// Socket errors are grouped: aborted, reset or refused connections give NET_CONN_FAILED;
        /// network or host unreachable, network reset and host not found give NET_NO_CONN; any
        /// other socket code gives NET_GENERIC.
        /// </summary>
        void OnError(BestHTTP.WebSocket.WebSocket ws, Exception ex) {
            if (ws == mWebSocket) {
                mWebSocket = null;
            }
            Error err = Error.NET_UNKNOWN;
            if (ex is SocketException) {
                var socketException = (SocketException)ex;
                switch (socketException.SocketErrorCode) {
                    case SocketError.ConnectionAborted:
                    case SocketError.ConnectionReset:
                    case SocketError.ConnectionRefused:
                        err = Error.NET_CONN_FAILED;
                        break;
                    case SocketError.NetworkDown:
                    case SocketError.NetworkUnreachable:
                    case SocketError.NetworkReset:
                    case SocketError.HostUnreachable:
                    case SocketError.HostNotFound:
                        err = Error.NET_NO_CONN;
                        break;
                    default:
                        err = Error.NET_GENERIC;
                        break;
                }
            } else {
                // A null exception, which OnClosed can pass as the inner exception, skips the log
                // but still reports NET_GENERIC.
                if (ex != null) {
                    Debug.LogWarning("[Playground] Handled Exception: " + ex.Message + "\n" + ex.StackTrace);
                }
                err = Error.NET_GENERIC;
            }

            Notify(delegate (IConnectionDelegate del) {
                del.OnError(this, err);
            });
        }
    }
}
