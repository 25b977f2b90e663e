/*
 * Adds and removes the 4-byte big-endian format id that starts a TIP message. RemoveFormatId
 * expects at least 4 bytes, which TipMessageValidator checks first on the receive path.
 */
using System;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Transport.TerminalIdentification
{
    internal static class TipMessageConverter
    {
        public static byte[] ToTipMessagePayload(byte[] tipApplicationMessage)
        {
            return RemoveFormatId(tipApplicationMessage);
        }

        private static byte[] RemoveFormatId(byte[] messageBytes)
        {
            int newLength = messageBytes.Length - 4;
            byte[] bytes = new byte[newLength];
            Array.Copy(messageBytes, 4, bytes, 0, newLength);

            return bytes;
        }

        public static byte[] ToTipApplicationMessage(byte[] tipMessagePayload)
        {
            // An empty payload stays empty, without the format id, so it is framed as the
            // zero-length message that also serves as keep-alive.
            if (tipMessagePayload.Length == 0)
            {
                return new byte[0];
            }

            return InsertFormatId(tipMessagePayload);
        }

        private static byte[] InsertFormatId(byte[] contentBytes)
        {
            return BytesUtil.ConcatenateByteArrays(CreateFormatIdBytes(), contentBytes);
        }

        private static byte[] CreateFormatIdBytes()
        {
            // Format id 1, reversed on little-endian machines to give 00 00 00 01.
            byte[] formatId = BitConverter.GetBytes(1);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(formatId);
            }

            return formatId;
        }
    }
}
