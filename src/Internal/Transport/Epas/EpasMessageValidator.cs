/*
 * Checks that a buffer starts with a complete frame: it must be non-null, at least four bytes
 * long, and declare a length no larger than the bytes after the prefix. Trailing extra bytes are
 * allowed, and EpasContentExtractor returns them as its Remainder.
 */
using System;
using NLog;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    /// <summary>
    /// Validator for Epas message.
    /// </summary>
    internal static class EpasMessageValidator
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasMessageValidator).ToString());

        public static bool IsValid(byte[] epasMessage)
        {
            if (epasMessage == null)
            {
                logger.Error("EPAS message validation failed: Empty EPAS message received");
                return false;
            }

            // Must run before any prefix read, because reading the prefix copies four bytes and
            // would throw on a shorter array.
            if (IsLessThanMinimumLength(epasMessage))
            {
                logger.Error("EPAS message validation failed: EPAS message is incomplete (less than minimum length)");
                return false;
            }

            // For example, prefix 00 00 00 0A with only 6 bytes after it gives 10 > 6, so the
            // frame is incomplete and the caller must wait for more data.
            if (IsPrefixContentLengthLargerThanContentLength(epasMessage))
            {
                logger.Error("EPAS message validation failed: EPAS message is incomplete");
                return false;
            }

            if (IsMoreThanMaximumLength(epasMessage))
            {
                logger.Error("EPAS message validation failed: EPAS message too long. Maximum length is Integer value");
                return false;
            }

            return true;
        }

        private static bool IsMoreThanMaximumLength(byte[] epasMessage)
        {
            return EpasUtil.GetContentLengthByPrefixLengthBytes(epasMessage) > Int32.MaxValue;
        }

        private static bool IsLessThanMinimumLength(byte[] epasMessage)
        {
            return epasMessage.Length < EpasConstants.PrefixLengthBytesCount;
        }

        private static bool IsPrefixContentLengthLargerThanContentLength(byte[] epasMessage)
        {
            uint prefixContentLength     = EpasUtil.GetContentLengthByPrefixLengthBytes(epasMessage);
            uint actualContentLength = ComputeContentLength(epasMessage);

            return prefixContentLength > actualContentLength;
        }

        private static uint ComputeContentLength(byte[] epasMessage)
        {
            // The earlier minimum-length check guarantees Length is at least four, so this
            // unsigned subtraction cannot wrap.
            return (uint)epasMessage.Length - (uint)EpasConstants.PrefixLengthBytesCount;
        }
    }
}
