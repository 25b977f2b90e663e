/*
 * Fixes the size of the EPAS length prefix at four bytes.
 */
namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal class VimEpasConstants
    {
        public VimEpasConstants() {}

        public static readonly int PrefixLengthBytesCount = 4;
    }
}
