using Playground.Utils;

namespace Playground.Transport {
    /// <summary>
    /// Base class for managing a bi-directional connection.
    /// 
    /// A <code>Connection</code> is a simple class designed to establish a non-blocking
    /// communication channel of byte-streams between a client and server.
    /// </summary>
    public abstract class Connection : Notifier<IConnectionDelegate> {
        public string Address { get; set; }
        public int Port { get; set; }

        public abstract void Open();
        /// <summary>
        /// The default implementation ignores the endpoint; subclasses that support endpoints
        /// override it.
        /// </summary>
        public virtual void Open(string endpoint) { }
        public abstract void Close();
        public abstract void Send(byte[] data, object args = null);
        protected Connection() { }
    }
}
