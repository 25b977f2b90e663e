/*
 * Reads the first 4 bytes of a transport message as a big-endian unsigned length; the array must
 * hold at least 4 bytes. Example: 00 00 01 02 gives 258.
 */
using System;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal static class TransportMessageUtil
    {
        public static uint GetContentLengthByPrefixLengthBytes(byte[] transportMessage)
        {
            byte[] first4ByteTransportMessage = new byte[4];
            Array.Copy(transportMessage, first4ByteTransportMessage, 4);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(first4ByteTransportMessage);
            }

            return BitConverter.ToUInt32(first4ByteTransportMessage, 0);
        }
    }
}
