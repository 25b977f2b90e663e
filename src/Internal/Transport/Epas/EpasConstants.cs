using System;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal static class EpasConstants
    {
        /// <summary>
        /// The length prefix is a four-byte big-endian unsigned count of the body bytes that follow
        /// it.
        /// </summary>
        public static readonly int PrefixLengthBytesCount = 4; // Size of Int32, see https://msdn.microsoft.com/en-us/library/s3f49ktz.aspx

    }
}
