/*
 * Splits one length-prefixed application message off the front of a byte buffer. Run validates the
 * buffer, then either copies out the content after the 4-byte length prefix and keeps whatever
 * follows as the remainder, or leaves the content unset and hands back the whole buffer as the
 * remainder. Run must be called before Content or Remainder is read.
 */
using System;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal class ApplicationMessageExtractor
    {
        private readonly byte[] bytes;
        private byte[] content;
        private byte[] remainder;

        public ApplicationMessageExtractor(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public void Run()
        {
            if (IsContainingValidApplicationMessage())
            {
                ExtractContentAndSetRemainder();
            }
            else
            {
                SetRemainderSameAsBytes();
            }
        }

        /// <summary>
        /// Null until Run finds a complete message. An empty array here is a valid zero-length
        /// message, which is not the same as null.
        /// </summary>
        public TransportData Content => content == null
            ? null
            : new TransportData(TransportDataType.ApplicationMessage, content);

        public byte[] Remainder => remainder;

        private bool IsContainingValidApplicationMessage()
        {
            return TransportMessageValidator.IsValid(bytes);
        }

        private void ExtractContentAndSetRemainder()
        {
            content = GetContent(bytes);
            remainder = GetRemainingBytes(bytes, content.Length);
        }

        private byte[] GetContent(byte[] bytes)
        {
            uint contentLengthByPrefixBytes = TransportMessageUtil.GetContentLengthByPrefixLengthBytes(bytes);
            byte[] text = new byte[contentLengthByPrefixBytes];
            Array.Copy(bytes, 4, text, 0, contentLengthByPrefixBytes);
            return text;
        }

        private byte[] GetRemainingBytes(byte[] bytes, int contentLength)
        {
            // Example: bytes 00 00 00 03 41 42 43 00 00 give content 41 42 43. Since 4 + 3 = 7 of
            // the 9 bytes are used, the remainder is 00 00.
            int contentTotalLengthInBytes = 4 + contentLength;

            // A buffer holding exactly one message yields a null remainder rather than an empty
            // array.
            if (contentTotalLengthInBytes == bytes.Length)
            {
                return null;
            }

            int remainderLengthInBytes = bytes.Length - contentTotalLengthInBytes;
            byte[] remainingBytes = new byte[remainderLengthInBytes];
            Array.Copy(bytes, contentTotalLengthInBytes, remainingBytes, 0, remainderLengthInBytes);
            return remainingBytes;
        }

        private void SetRemainderSameAsBytes()
        {
            remainder = bytes;
        }
    }
}
