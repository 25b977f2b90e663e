/*
 * Adds and strips the four-byte format identifier that frames identification messages. The
 * identifier is written big-endian, so format 1 becomes bytes 00 00 00 01 on any machine.
 * Non-empty content is appended after it, while empty content comes back as a new empty array with
 * no prefix.
 */
using System;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol
{
    internal class VimTerminalIdentificationMessageConverter
    {
        public static byte[] ToTIPMessage(byte[] content)
        {
            byte[] contentBytes = new byte[content.Length];
            if (content.Length == 0)
            {
                Array.Copy(content, contentBytes, content.Length);
                return contentBytes;
            }

            return InsertFormatId(content);
        }

        public static byte[] FromTipMessage(byte[] tipMessage)
        {
            return RemoveFormatId(tipMessage);
        }

        private static byte[] RemoveFormatId(byte[] messageBytes)
        {
            // Assumes at least four bytes, which the validator checks before content is extracted;
            // an eight-byte message yields four content bytes.
            int contentLen = messageBytes.Length - VimTerminalIdentificationConstants.FormatIDBytesCount;
            byte[] content = new byte[contentLen];
            Array.Copy(messageBytes, VimTerminalIdentificationConstants.FormatIDBytesCount, content, 0, contentLen);

            return content;
        }

        private static byte[] InsertFormatId(byte[] contentBytes)
        {
            return BytesUtil.ConcatenateByteArrays(CreateFormatIdBytes(), contentBytes);
        }

        private static byte[] CreateFormatIdBytes()
        {
            byte[] formatIdBytes = BitConverter.GetBytes(VimTerminalIdentificationConstants.FormatID);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(formatIdBytes);
            }

            return formatIdBytes;
        }
    }
}
