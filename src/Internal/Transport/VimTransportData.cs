/*
 * Mutable carrier for transport bytes plus their source and type. Bytes can be replaced after
 * construction, as the EPAS handler does when framing outgoing data.
 */
namespace Ixdara.Vim.Internal.Transport
{
    internal class VimTransportData
    {
        private byte[] bytes;
	    private string source;
	    private VimTransportType type;

        public byte[] Bytes
        {
            get { return bytes; }
            set { bytes = value; }
        }

        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        public VimTransportType Type
        {
            get { return type; }
            set { type = value; }
        }

        public VimTransportData(byte[] bytes)
        {
            this.bytes = bytes;
        }
	}

}
