/*
 * Single callback for when the transport's connection is closed.
 */
namespace Ixdara.Vim.Internal.Protocol
{
    interface IVimTransportListener
    {
        void OnConnectionClosed();
    }
}
