/*
 * Byte length of the format id prefix and the expected id value.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol
{
    static class TIPConstants
    {
        public static readonly int FormatIDBytesCount = 4;

        public static readonly int FormatID = 1;
    }
}
