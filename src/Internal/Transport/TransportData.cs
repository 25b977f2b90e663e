/*
 * Tags a byte array with its transport data type. The array is stored as passed, uncopied, and may
 * be null.
 */
namespace Ixdara.Vim.Internal.Transport
{
    internal class TransportData
    {
        public TransportDataType Type { get; }
        public byte[] Bytes { get; }

        public TransportData(TransportDataType type, byte[] bytes)
        {
            Type = type;
            Bytes = bytes;
        }
    }
}
