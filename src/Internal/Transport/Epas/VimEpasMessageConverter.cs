/*
 * Adds and removes the four-byte big-endian length prefix that frames EPAS messages. ToMessage
 * prepends the content length, and FromMessage drops the first four bytes without reading them.
 */
using System;
using System.Linq;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal class VimEpasMessageConverter
    {
        internal static byte[] ToMessage(byte[] contentBytes)
        {
            return InsertPrefixLengthBytes(contentBytes);
        }

        internal static byte[] FromMessage(byte[] messageBytes)
        {
            return ExtractContentBytes(messageBytes);
        }

        private static byte[] ExtractContentBytes(byte[] epasMessageBytes)
        {
            int sourceIndex = VimEpasConstants.PrefixLengthBytesCount;
            // Assumes at least four bytes; the prefix value is not compared with the payload.
            int contentPayloadLength = epasMessageBytes.Length - VimEpasConstants.PrefixLengthBytesCount;
            var result = new byte[contentPayloadLength];
            Array.Copy(epasMessageBytes, sourceIndex, result, 0, contentPayloadLength);
            return result;
        }

	    private static byte[] InsertPrefixLengthBytes(byte[] contentBytes)
	    {
            return BytesUtil.ConcatenateByteArrays(CreatePrefixContentLengthBytes(contentBytes.Length), contentBytes);
	    }
    
        private static byte[] CreatePrefixContentLengthBytes(int lengthOfTextInBytes)
        {
            // BitConverter uses host byte order, so little-endian hosts reverse the bytes to get
            // big-endian. A 3-byte payload gets the prefix 00 00 00 03.
            var lengthBytes = BitConverter.GetBytes(lengthOfTextInBytes);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(lengthBytes);
            }

            return lengthBytes;
        }
    }
}
