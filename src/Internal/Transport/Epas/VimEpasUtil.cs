using System;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal class VimEpasUtil
    {
        /// <summary>
        /// Reads the first 4 bytes as a big-endian unsigned length; the caller must ensure at least
        /// 4 bytes exist.
        /// </summary>
        public static uint GetContentLengthByPrefixLengthBytes(byte[] epasMessage)
        {
            var prefixContentLengthBytes = new byte[VimEpasConstants.PrefixLengthBytesCount];
            Array.Copy(epasMessage, prefixContentLengthBytes, VimEpasConstants.PrefixLengthBytesCount);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(prefixContentLengthBytes);
            }
            return BitConverter.ToUInt32(prefixContentLengthBytes, 0);
        }
    }
}
