/*
 * Framing for a TIP message: a four-byte big-endian format ID, which must equal 1, comes before
 * the TIP content.
 */
using System;

namespace Ixdara.Vim.Internal.Transport.TerminalIdentification
{
    internal static class TIPConstants
    {
        public static readonly int FormatIDBytesCount = 4; // Size of Int32, see https://msdn.microsoft.com/en-us/library/s3f49ktz.aspx
        public static readonly int FormatID = 1;
    }
}
