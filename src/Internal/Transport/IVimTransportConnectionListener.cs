/*
 * Callback contract for a transport connection: failed connect, data received, a failed send with
 * its data and reason, and connection closed.
 */
namespace Ixdara.Vim.Internal.Transport
{
    interface IVimTransportConnectionListener
    {
        void OnConnectFailed();
        void OnDataReceived(VimTransportData data);
        void OnSendFailed(VimTransportData data, string reason);
        void OnConnectionClosed();
    }
}
