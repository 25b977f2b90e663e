/*
 * The kinds of Ethernet transport event, each with a fixed numeric value.
 */
namespace Ixdara.Vim.Internal.Transport.Ethernet
{
    internal enum EthernetEventType
    {
        Receive = 0,
        Send = 1,
        Close = 2,
        ConnectionClosed = 3
    }
}
