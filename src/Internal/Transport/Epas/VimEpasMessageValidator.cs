/*
 * Checks that a buffer starts with a complete EPAS message. It throws a VimException carrying the
 * reason instead of returning false, so a true result means the prefix can be read and its payload
 * copied.
 */
using System;
using NLog;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal class VimEpasMessageValidator
    {
        public static bool IsValid(byte[] epasMessage)
        {
            // The null and minimum-length checks must run first, because the later checks read the
            // four prefix bytes.
            if (epasMessage == null)
            {
                throw new VimException(VimErrorType.EPAS_MESSAGE_EMPTY);
            }
            if (IsLessThanMinimumLength(epasMessage))
            {
                throw new VimException(VimErrorType.EPAS_MESSAGE_SHORT);
            }
            // Extra bytes after the payload are allowed. Only a prefix promising more bytes than
            // are present fails, which is how a partly received message shows up.
            if (IsPrefixContentLengthLargerThanContentLength(epasMessage))
            {
                throw new VimException(VimErrorType.EPAS_MESSAGE_SHORT);
            }
            if (IsMoreThanMaximumLength(epasMessage))
            {
                throw new VimException(VimErrorType.EPAS_MESSAGE_LONG);
            }
            return true;
        }

        private static bool IsMoreThanMaximumLength(byte[] epasMessage)
        {
            return VimEpasUtil.GetContentLengthByPrefixLengthBytes(epasMessage) > Int32.MaxValue;
        }

        private static bool IsLessThanMinimumLength(byte[] epasMessage)
        {
            return epasMessage.Length < VimEpasConstants.PrefixLengthBytesCount;
        }

        private static bool IsPrefixContentLengthLargerThanContentLength(byte[] epasMessage)
        {
            uint prefixContentLength = VimEpasUtil.GetContentLengthByPrefixLengthBytes(epasMessage);
            uint contentLength = ComputeContentLength(epasMessage);
            return prefixContentLength > contentLength;
        }

        private static uint ComputeContentLength(byte[] epasMessage)
        {
            return (uint) (epasMessage.Length - VimEpasConstants.PrefixLengthBytesCount);
        }
    }
}
