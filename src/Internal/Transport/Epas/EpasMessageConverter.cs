/*
 * Adds or removes the four-byte length prefix of a frame. ToMessage prepends the content length as
 * a big-endian int32. FromMessage drops the first four bytes and keeps the rest without reading
 * the prefix.
 */
using System;
using System.Linq;
using System.Text;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal static class EpasMessageConverter
    {
        internal static byte[] ToMessage(byte[] contentBytes)
        {
            byte[] messageBytes = InsertPrefixLengthBytes(contentBytes);

            return messageBytes;
        }

        internal static byte[] FromMessage(byte[] messageBytes)
        {
            byte[] epasContentBytes = ExtractContentBytes(messageBytes);

            return epasContentBytes;
        }

        private static byte[] ExtractContentBytes(byte[] epasMessageBytes)
        {
            int sourceIndex = EpasConstants.PrefixLengthBytesCount;
            // Everything after the prefix counts as content whatever the prefix says. Input
            // shorter than four bytes gives a negative length, and the allocation throws.
            int epasContentBytesLength = epasMessageBytes.Length - EpasConstants.PrefixLengthBytesCount;

            byte[] epasContentBytes = new byte[epasContentBytesLength];
            Array.Copy(epasMessageBytes, sourceIndex, epasContentBytes, 0, epasContentBytesLength);

            return epasContentBytes;
        }

        private static byte[] InsertPrefixLengthBytes(byte[] contentBytes)
        {
            return BytesUtil.ConcatenateByteArrays(CreatePrefixContentLengthBytes(contentBytes.Length), contentBytes);
        }

        private static byte[] CreatePrefixContentLengthBytes(int lengthOfTextInBytes)
        {
            // For example, length 5 gives 05 00 00 00 on a little-endian machine, which is
            // reversed to 00 00 00 05.
            byte[] bytes = BitConverter.GetBytes(lengthOfTextInBytes);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return bytes;
        }
    }
}
