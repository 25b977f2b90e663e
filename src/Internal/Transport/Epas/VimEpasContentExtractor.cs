/*
 * Splits one length-prefixed EPAS message off the front of a byte buffer and keeps the rest for
 * later. Run validates the buffer first. On success, Content holds the payload and Remainder holds
 * the bytes after it, or null when nothing follows. On failure, Content stays null and Remainder
 * is the whole input, so the caller can wait for more data.
 */
using System;
using NLog;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal class VimEpasContentExtractor
    {
        static readonly Logger logger = LogManager.GetLogger(typeof(VimEpasContentExtractor).ToString());

        private readonly byte[] bytes;
        private byte[] content;
        private byte[] remainder;

        public VimEpasContentExtractor(byte[] bytes)
        {
            this.bytes = bytes;
        }

        /// <summary>
        /// Must be called before Content or Remainder are read, since both are null until then.
        /// Example: bytes 00 00 00 02 41 42 43 give Content 41 42 and Remainder 43.
        /// </summary>
        public void Run()
        {
            if (!IsBytesContainingValidEpasMessage())
            {
                SetRemainderSameAsBytes();
                return;
            }
            ExtractContentAndSetRemainder();
        }

        public byte[] Content
        {
            get { return content; }
        }

        public byte[] Remainder
        {
            get { return remainder; }
        }

        private void SetRemainderSameAsBytes()
        {
            remainder = bytes;
        }

        private void ExtractContentAndSetRemainder()
        {
            content = GetContent(bytes);
            remainder = GetRemainingBytes(bytes, content.Length);
        }

        private byte[] GetContent(byte[] bytes)
        {
            uint contentLength = VimEpasUtil.GetContentLengthByPrefixLengthBytes(bytes);
            var content = new byte[contentLength];
            Array.Copy(bytes, VimEpasConstants.PrefixLengthBytesCount, content, 0, contentLength);

            return content;
        }

        private byte[] GetRemainingBytes(byte[] bytes, int contentLength)
        {
            // Null rather than an empty array means the buffer held exactly one message.
            int expectedFullLength = VimEpasConstants.PrefixLengthBytesCount + contentLength;
            if (expectedFullLength == bytes.Length)
            {
                return null;
            }

            int remainingBytesCount = bytes.Length - expectedFullLength;
            var remaining = new byte[remainingBytesCount];
            Array.Copy(bytes, expectedFullLength, remaining, 0, remainingBytesCount);

            return remaining;
        }

        private bool IsBytesContainingValidEpasMessage()
        {
            try
            {
                // Validation reports an incomplete or malformed buffer by throwing. The exception
                // is logged here and the buffer is treated as not yet valid.
                return VimEpasMessageValidator.IsValid(bytes);
            }
            catch (VimException e)
            {
                logger.Error(e,"EPAS message validation failed:");
            }
            return false;
        }
    }
}
