/*
 * Protocol event kinds with implicit values, Send 0 through Terminate 4.
 */
namespace Ixdara.Vim.Internal.Protocol  {
    internal enum ProtocolEventType {
        Send,
        Receive,
        Timeout,
        ConnectionClosed,
        Terminate
    }
}
