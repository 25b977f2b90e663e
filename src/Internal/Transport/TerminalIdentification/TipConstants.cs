/*
 * The format ID field is 4 bytes long and its value is 1.
 */
namespace Ixdara.Vim.Internal.Transport.TerminalIdentification {
    internal static class TipConstants {
		public const int FormatIDBytesCount = 4;

        public const int FormatID = 1;
    }
}
