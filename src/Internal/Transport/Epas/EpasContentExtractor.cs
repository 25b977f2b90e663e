/*
 * Splits one length-prefixed frame off the front of a byte buffer. Run validates the buffer, then
 * copies the declared number of bytes that follow the four-byte big-endian prefix into Content,
 * and any later bytes into Remainder. If the buffer does not start with a complete frame, Content
 * stays null and Remainder is the whole input.
 */
using System;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal class EpasContentExtractor
    {
        private readonly byte[] bytes;

        private byte[] content;
        private byte[] remainder;

        public EpasContentExtractor(byte[] bytes)
        {
            this.bytes = bytes;
        }

        /// <summary>
        /// Content and Remainder are both null until Run has been called.
        /// </summary>
        public void Run()
        {
            if (IsBytesContainingValidEpasMessage() == false)
            {
                SetRemainderSameAsBytes();
                return;
            }

            ExtractContentAndSetRemainder();
        }

        public byte[] Content
        {
            get
            {
                return content;
            }
        }

        public byte[] Remainder
        {
            get
            {
                return remainder;
            }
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
            // Validation has already ensured this length fits within the bytes after the prefix.
            uint contentLength = EpasUtil.GetContentLengthByPrefixLengthBytes(bytes);
            byte[] content = new byte[contentLength];
            Array.Copy(bytes, EpasConstants.PrefixLengthBytesCount, content, 0, contentLength);

            return content;
        }

        private byte[] GetRemainingBytes(byte[] bytes, int contentLength)
        {
            int remainingIndex = EpasConstants.PrefixLengthBytesCount + contentLength;

            // When the frame fills the buffer exactly, the result is null rather than an empty
            // array. For example, prefix 00 00 00 03 plus 3 content bytes plus 2 extra bytes gives
            // an index of 7 in a 9-byte buffer, so the remainder is 2 bytes.
            if(remainingIndex == bytes.Length)
            {
                return null;
            }

            int remainingLength = bytes.Length - remainingIndex;

            byte[] remaining = new byte[remainingLength];
            Array.Copy(bytes, remainingIndex, remaining, 0, remainingLength);

            return remaining;
        }

        private bool IsBytesContainingValidEpasMessage()
        {
            return EpasMessageValidator.IsValid(bytes);
        }
    }
}
