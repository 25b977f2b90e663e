/*
 * Converts between raw content and the EPAS transport message, which is the content preceded by
 * its length as a 4-byte big-endian integer.
 */
using System;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal static class TransportMessageConverter
    {
        internal static byte[] ToApplicationMessage(byte[] transportMessage)
        {
            return ExtractApplicationMessage(transportMessage);
        }

        private static byte[] ExtractApplicationMessage(byte[] transportMessage)
        {
            // remove prefix length bytes
            int startIndex = 4;
            // Assumes at least the 4 prefix bytes are present. The prefix value itself is not
            // read, so everything after it counts as the message.
            int totalApplicationMessageLength = transportMessage.Length - 4;
            byte[] applicationMessage = new byte[totalApplicationMessageLength];
            Array.Copy(transportMessage, startIndex, applicationMessage, 0, totalApplicationMessageLength);
            return applicationMessage;
        }

        internal static byte[] ToTransportMessage(byte[] contentBytes)
        {
            return InsertPrefixLengthBytes(contentBytes);
        }

        private static byte[] InsertPrefixLengthBytes(byte[] contentBytes)
        {
            return BytesUtil.ConcatenateByteArrays(CreatePrefixContentLengthBytes(contentBytes.Length), contentBytes);
        }

        private static byte[] CreatePrefixContentLengthBytes(int lengthOfTextInBytes)
        {
            // BitConverter writes in machine order, and reversing on little-endian machines gives
            // big-endian. Example: length 3 becomes 00 00 00 03, and empty content gives 00 00 00
            // 00.
            byte[] bytes = BitConverter.GetBytes(lengthOfTextInBytes);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return bytes;
        }
    }
}
