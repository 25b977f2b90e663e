using System;
using System.Linq;
using System.Text;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Transport.TerminalIdentification
{
    /// <summary>
    /// Adds or strips the four-byte format ID that sits between the length prefix and the message
    /// body.
    /// </summary>
    internal static class TIPMessageConverter
    {
        // Convert EPAS content bytes to TIP message format.
        // TIP simply extends the EPAS protocol by adding a format ID to it.
        // That is the first four bytes in a TIP message is the format ID, while the remaining bytes is the EPAS message.
        public static byte[] ToTIPMessage(byte[] content)
        {
            // Make a copy to not modify the input array.
            byte[] tipMessageBytes = new byte[content.Length];
            // An empty message is sent as it is, with no format ID. A copy of zero bytes still
            // returns a new array.
            if (content.Length == 0)
            {
                Array.Copy(content, tipMessageBytes, content.Length);
                return tipMessageBytes;
            }
            else
            {
                return InsertFormatId(content);
            }
        }

        /// <summary>
        /// Needs at least four bytes. Shorter input gives a negative length and an exception, so
        /// callers check with TIPMessageValidator first.
        /// </summary>
        public static byte[] FromTIPMessage(byte[] tipMessage)
        {
            return RemoveFormatId(tipMessage);
        }

        private static byte[] RemoveFormatId(byte[] messageBytes)
        {
            int epasContentLength = messageBytes.Length - TIPConstants.FormatIDBytesCount;
            byte[] epasContent = new byte[epasContentLength];
            Array.Copy(messageBytes, TIPConstants.FormatIDBytesCount, epasContent, 0, epasContentLength);

            return epasContent;
        }

        private static byte[] InsertFormatId(byte[] contentBytes)
        {
            return BytesUtil.ConcatenateByteArrays(CreateFormatIdBytes(), contentBytes);
        }

        /// <summary>
        /// Format ID 1 is written as 00 00 00 01 on the wire, whatever the byte order of the host.
        /// </summary>
        private static byte[] CreateFormatIdBytes()
        {
            byte[] bytes = BitConverter.GetBytes(TIPConstants.FormatID);

            if (BitConverter.IsLittleEndian)
            {
                // The decoders at IxdaRa terminal (Java) expects big endian bytes,
                // while .NET usually produces little endian bytes.
                Array.Reverse(bytes);
            }

            return bytes;
        }
    }
}
