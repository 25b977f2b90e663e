/*
 * Transport kinds: TCP is 0 and so the default, and RS232 is 1.
 */
namespace Ixdara.Vim.Internal.Transport {
    internal enum TransportType {
        TCP,
        RS232
    }
}
