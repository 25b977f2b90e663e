/*
 * Decides whether a buffer starts with a complete transport message. The buffer must be non-null,
 * hold the 4-byte prefix, carry at least as many bytes after the prefix as the prefix states, and
 * state a length that fits in an int. The checks run in that order, stop at the first failure, and
 * log the reason.
 */
using NLog;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal static class TransportMessageValidator
    {
        private static readonly Logger logger =
            LogManager.GetLogger(typeof(TransportMessageValidator).ToString());

        public static bool IsValid(byte[] transportMessage)
        {
            if (transportMessage == null)
            {
                logger.Error("Transport message validation failed: Empty message received.");
                return false;
            }

            if (IsLessThanMinimumLength(transportMessage))
            {
                logger.Error("Transport message validation failed: Transport message is incomplete (less than minimum length).");
                return false;
            }

            // Bytes beyond the stated length are allowed, since they belong to the following
            // messages; only too few bytes fail. This is logged as a warning because it is the
            // usual state while a message arrives split over several reads.
            if (IsPrefixContentLengthLargerThanContentLength(transportMessage))
            {
                logger.Warn("Transport message validation failed: Transport message is incomplete.");
                return false;
            }

            if (IsPrefixContentLengthLargerThanMaximumLength(transportMessage))
            {
                logger.Error("Transport message validation failed: Transport message too long.");
                return false;
            }

            return true;
        }

        private static bool IsLessThanMinimumLength(byte[] epasMessage)
        {
            const int minimumMessageLength = 4;
            return epasMessage.Length < minimumMessageLength;
        }

        private static bool IsPrefixContentLengthLargerThanContentLength(byte[] epasMessage)
        {
            uint prefixContentLength =
                TransportMessageUtil.GetContentLengthByPrefixLengthBytes(epasMessage);

            uint contentLength = ComputeContentLength(epasMessage);

            return prefixContentLength > contentLength;
        }

        private static uint ComputeContentLength(byte[] epasMessage)
        {
            // The cast cannot go negative here, because shorter buffers were rejected earlier.
            return (uint)(epasMessage.Length - 4); // 4 = prefix length bytes
        }

        private static bool IsPrefixContentLengthLargerThanMaximumLength(byte[] epasMessage)
        {
            uint prefixContentLength =
                TransportMessageUtil.GetContentLengthByPrefixLengthBytes(epasMessage);

            return prefixContentLength > int.MaxValue;
        }
    }
}
