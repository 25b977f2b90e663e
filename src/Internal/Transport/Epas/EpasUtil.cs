using System;
using System.Linq;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal static class EpasUtil
    {
        /// <summary>
        /// Reads the first four bytes as a big-endian unsigned number. The caller must make sure
        /// there are at least four bytes.
        /// </summary>
        public static uint GetContentLengthByPrefixLengthBytes(byte[] epasMessage)
        {
            byte[] lengthInBytes = new byte[EpasConstants.PrefixLengthBytesCount];
            Array.Copy(epasMessage, lengthInBytes, EpasConstants.PrefixLengthBytesCount);

            if (BitConverter.IsLittleEndian)
            {
                // Decoders at Ixdara Payment Terminals expects messages with big endian.
                // Reverse when terminal use little endian.
                Array.Reverse(lengthInBytes);
            }
            return BitConverter.ToUInt32(lengthInBytes, 0);
        }
    }
}
