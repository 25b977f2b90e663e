/*
 * Prefix length byte count, 4; because it is a const, its value is compiled into callers.
 */
namespace Ixdara.Vim.Internal.Transport.Epas {
    internal static class TransportMessageConstants {
        public const int PrefixLengthBytesCount = 4;
    }
}
