/*
 * Frames terminal identification messages by putting a 4-byte big-endian format id in front of the
 * content, and strips those 4 bytes again on receipt. With FormatID 1 the prefix is 00 00 00 01,
 * so 3 content bytes become a 7-byte message.
 */
using System;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol
{
    static class TIPMessageConverter
    {
        public static byte[] ToTIPMessage(byte[] content)
        {
            var messageBytes = new byte[content.Length];

            // Empty content gets no prefix and comes back as a new empty array.
            if(content.Length == 0)
            {
                Array.Copy(content, messageBytes, content.Length);
                return messageBytes;
            }

            return InsertFormatId(content);
        }

        public static byte[] FromTIPMessage(byte[] tipMessage)
        {
            return RemoveFormatId(tipMessage);
        }

        /// <summary>
        /// Expects at least FormatIDBytesCount bytes and does not check the id itself; a 10-byte
        /// message yields the 6 bytes that start at offset 4. A shorter array gives a negative
        /// size, and the allocation throws.
        /// </summary>
        private static byte[] RemoveFormatId(byte[] messageBytes)
        {
            var newSize = messageBytes.Length - TIPConstants.FormatIDBytesCount;
            var newBytes = new byte[newSize];

            Array.Copy(messageBytes, TIPConstants.FormatIDBytesCount, newBytes, 0, newSize);

            return newBytes;
        }

        private static byte[] InsertFormatId(byte[] contentBytes)
        {
            var formatIdBytes = CreateFormatIdBytes();

            return formatIdBytes.ConcatenateByteArrays(contentBytes);
        }

        /// <summary>
        /// BitConverter follows machine byte order, so on little-endian machines the bytes are
        /// reversed to put the most significant byte first.
        /// </summary>
        private static byte[] CreateFormatIdBytes()
        {
            var bytes = BitConverter.GetBytes(TIPConstants.FormatID);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
