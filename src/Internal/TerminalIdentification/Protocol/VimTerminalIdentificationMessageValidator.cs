/*
 * Decides whether received bytes form an acceptable identification message. The checks run in
 * order and stop at the first failure: a null array, fewer than four bytes, a prefix that does not
 * decode big-endian to format 1, then content after the prefix that does not decode as UTF-8 into
 * a request envelope. It returns true only when all of them pass.
 */
using System;
using NLog;
using Ixdara.Vim.Internal.Util;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol
{
    internal class VimTerminalIdentificationMessageValidator
    {
        public static bool IsValid(byte[] bytes)
        {
            if (bytes == null)
            {
                return false;
            }

            if (LessThanMinimumLength(bytes))
            {
                return false;
            }

            // The length check must come first because both reading the prefix and extracting the
            // content copy four bytes unconditionally.
            return HasValidFormatId(bytes) && HasTIPMessageRequest(bytes);
        }

        private static bool LessThanMinimumLength(byte[] bytes)
        {
            return bytes.Length < VimTerminalIdentificationConstants.FormatIDBytesCount;
        }

        private static bool HasValidFormatId(byte[] tipMessage)
        {
            return GetFormatId(tipMessage) == VimTerminalIdentificationConstants.FormatID;
        }

        private static bool HasTIPMessageRequest(byte[] tipMessage)
        {
            byte[] content = VimTerminalIdentificationMessageConverter.FromTipMessage(tipMessage);
            if (content == null)
            {
                return false;
            }

            string contentString = BytesUtil.ConvertUTF8BytesToString(content);
            if (contentString == null)
            {
                return false;
            }

            TIPMessageEnvelope envelope = new TIPMessageEnvelopeConverter().ToEnvelope(contentString);
            if (envelope == null)
            {
                return false;
            }

            if (!envelope.IsRequest())
            {
                return false;
            }

            return true;
        }

        private static int GetFormatId(byte[] contentBytes)
        {
            byte[] formatIdBytes = new byte[VimTerminalIdentificationConstants.FormatIDBytesCount];
            Array.Copy(contentBytes, formatIdBytes, VimTerminalIdentificationConstants.FormatIDBytesCount);
            // The prefix is big-endian on the wire, so on little-endian hosts the bytes are
            // reversed before BitConverter reads them; 00 00 00 01 thus reads as 1.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(formatIdBytes);
            }

            return BitConverter.ToInt32(formatIdBytes, 0);
        }
    }
}
