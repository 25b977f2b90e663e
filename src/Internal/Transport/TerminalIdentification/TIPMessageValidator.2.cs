/*
 * Accepts a byte array only if it has at least four bytes and those first four bytes, read as a
 * big-endian int32, equal TIPConstants.FormatID. Nothing after the ID is inspected, so exactly
 * four bytes with an empty body passes.
 */
using System;
using System.Linq;

namespace Ixdara.Vim.Internal.Transport.TerminalIdentification
{
    internal static class TIPMessageValidator
    {
        public static bool IsValid(byte[] bytes)
        {
            if (bytes == null) { return false; }

            // Minimum length
            if (IsLessThanMinimumLength(bytes)) { return false; }

            // Validate the TIP format ID
            if (!HasValidFormatId(bytes)) { return false;}

            return true;
        }

        private static bool IsLessThanMinimumLength(byte[] bytes)
        {
            // This must be checked before GetFormatId, which copies four bytes.
            return bytes.Length < TIPConstants.FormatIDBytesCount;
        }

        private static bool HasValidFormatId(byte[] tipMessage)
        {
            return GetFormatId(tipMessage) == TIPConstants.FormatID;
        }

        private static int GetFormatId(byte[] contentBytes)
        {
            byte[] bytes = new byte[TIPConstants.FormatIDBytesCount];
            Array.Copy(contentBytes, bytes, TIPConstants.FormatIDBytesCount);
            if (BitConverter.IsLittleEndian)
            {
                // Decoders at IxdaRa Payment Terminals expects big endian bytes.
                // Reverse when terminal use little endian.
                Array.Reverse(bytes);
            }
            // For example, 00 00 00 01 is reversed on a little-endian machine to 01 00 00 00,
            // which reads as 1.
            return BitConverter.ToInt32(bytes, 0);
        }
    }
}
