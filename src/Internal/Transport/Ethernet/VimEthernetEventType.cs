/*
 * Enumerates four Ethernet event kinds; Close and ConnectionClosed are separate values.
 */
namespace Ixdara.Vim.Internal.Transport.Ethernet
{
    enum VimEthernetEventType
    {
        Receive,
        Send,
        Close,
        ConnectionClosed
    }
}
