/*
 * Framing constants: a four-byte prefix whose value identifies format one.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol
{
    internal class VimTerminalIdentificationConstants
    {
        public static readonly int FormatIDBytesCount = 4;
        public static readonly int FormatID = 1;
    }
}
