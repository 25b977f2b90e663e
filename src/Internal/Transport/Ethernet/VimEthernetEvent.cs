/*
 * Immutable record passed between the Ethernet client's threads: an event type plus bytes, which
 * are null for Close and ConnectionClosed events.
 */
namespace Ixdara.Vim.Internal.Transport.Ethernet
{
    internal class VimEthernetEvent
    {
        private readonly VimEthernetEventType type;
        private readonly byte[] bytes;

        internal VimEthernetEvent(VimEthernetEventType type, byte[] bytes)
        {
            this.type = type;
            this.bytes = bytes;
        }

        internal VimEthernetEventType Type
        {
            get { return type; }
        }

        internal byte[] Bytes
        {
            get { return bytes; }
        }
    }

}
