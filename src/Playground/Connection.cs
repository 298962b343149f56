/*
 * Defines the listener callbacks and the abstract transport base; subclasses implement Open, Close
 * and Send and report results to listeners through Notify.
 */
using Playground.Utils;

namespace Playground
{
namespace Transport
{

public interface IConnectionDelegate {
    void OnOpened(Connection connection, Error result);
    void OnClosed(Connection connection, Error error);
    void OnData(Connection connection, byte[] data, Error error);
    void OnError(Connection connection, Error error);
}

public abstract class Connection : Notifier<IConnectionDelegate>
{
    public string Address { get; set; }
    public int Port { get; set; }

    public abstract void Open();
    /// <summary>
    /// The default discards the endpoint; SharpWebsocket overrides this to put it into its URL.
    /// </summary>
    public virtual void Open(string endpoint) {
        Open();
    }
    public abstract void Close();
    public abstract void Send(byte[] data, object args = null);
}
}
}
