/*
 * Callback contract for an Ethernet link: bytes received, connection closed, and a failed send
 * that carries the bytes and a reason text.
 */
using Ixdara.Vim.Internal.Transport;

namespace Ixdara.Vim.Internal.Transport.Ethernet
{
    interface IVimEthernetListener
    {
        void ReceivedBytes(byte[] bytes);
        void ConnectionClosed();
        void SendBytesFailed(byte[] bytes, string reason);
    }
}
