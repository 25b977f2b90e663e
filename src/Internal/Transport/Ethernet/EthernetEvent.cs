/*
 * Immutable pairing of an EthernetEventType with a byte array; the array reference is stored as
 * given.
 */
namespace Ixdara.Vim.Internal.Transport.Ethernet
{
    internal class EthernetEvent
    {
        private readonly EthernetEventType type;
        private readonly byte[] bytes;

        internal EthernetEvent(EthernetEventType type, byte[] bytes)
        {
            this.type = type;
            this.bytes = bytes;
        }

        internal EthernetEventType Type => type;

        internal byte[] Bytes => bytes;
    }
}
