/*
 * Recognises a TIP message by a length of at least 4 bytes and a first 4 bytes that, read as a
 * big-endian int, equal 1. Null or shorter input is not TIP.
 */
using System;

namespace Ixdara.Vim.Internal.Transport.TerminalIdentification
{
    internal static class TipMessageValidator
    {
        public static bool IsTipMessage(byte[] bytes)
        {
            if (bytes == null)
            {
                return false;
            }

            // Length is checked first because GetFormatId copies 4 bytes unconditionally.
            return IsValidLength(bytes) && HasValidFormatId(bytes);
        }

        private static bool IsValidLength(byte[] bytes)
        {
            return bytes.Length >= 4; //4 bytes = 32-bit formatId
        }

        private static bool HasValidFormatId(byte[] tipMessage)
        {
            return GetFormatId(tipMessage) == 1;
        }

        private static int GetFormatId(byte[] contentBytes)
        {
            byte[] formatIdBytes = new byte[4];
            Array.Copy(contentBytes, formatIdBytes, 4);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(formatIdBytes);
            }

            return BitConverter.ToInt32(formatIdBytes, 0);
        }
    }
}
