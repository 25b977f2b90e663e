/*
 * Decides whether received bytes form a TIP request. The array must be non-null, at least 4 bytes
 * long and start with the big-endian format id 1, and the remaining bytes, decoded as UTF-8 JSON,
 * must parse into an envelope that is a request. The checks run in that order and stop at the
 * first failure, so the prefix is read only after the length check, and parsing happens only when
 * the format id matches.
 */
using System;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol
{
    static class TIPMessageValidator
    {
        public static bool IsValid(byte[] bytes)
        {
            if (bytes == null)
                return false;

            if (LessThanMinimumLength(bytes))
                return false;

            return HasValidFormatId(bytes) &&
                   HasTIPMessageRequest(bytes);
        }

        private static bool LessThanMinimumLength(byte[] bytes)
        {
            return bytes.Length < TIPConstants.FormatIDBytesCount;
        }

        private static bool HasValidFormatId(byte[] tipMessage)
        {
            var formatId = GetFormatId(tipMessage);

            return formatId == TIPConstants.FormatID;
        }

        private static bool HasTIPMessageRequest(byte[] tipMessage)
        {
            // The length check in IsValid guarantees at least 4 bytes, so stripping never gets a
            // negative size; a message of exactly 4 bytes gives empty content.
            var content = TIPMessageConverter.FromTIPMessage(tipMessage);
            if (content == null)
            {
                return false;
            }

            var json = content.ConvertUTF8BytesToString();
            if (json == null)
            {
                return false;
            }

            var envelope = new TIPMessageEnvelopeConverter().ToEnvelope(json);
            if (envelope == null)
            {
                return false;
            }

            return envelope.IsRequest();
        }

        /// <summary>
        /// Reads the first 4 bytes as a big-endian int: 00 00 00 01 gives 1, while 01 00 00 00
        /// gives 16777216 and fails the check.
        /// </summary>
        private static int GetFormatId(byte[] contentBytes)
        {
            var formatIdBytes = new byte[TIPConstants.FormatIDBytesCount];
            Array.Copy(contentBytes, formatIdBytes, TIPConstants.FormatIDBytesCount);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(formatIdBytes);
            }

            return BitConverter.ToInt32(formatIdBytes, 0);
        }
    }
}
