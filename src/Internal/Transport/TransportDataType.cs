/*
 * Kinds of transport data, TransportMessage 0 to IdentificationNexo 3.
 */
namespace Ixdara.Vim.Internal.Transport {
    internal enum TransportDataType {
        TransportMessage,
        ApplicationMessage,
        IdentificationTip,
        IdentificationNexo
    }
}
