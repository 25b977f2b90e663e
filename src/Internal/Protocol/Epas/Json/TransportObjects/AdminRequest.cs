/*
 * Admin request body naming the service by its ServiceIdentification string.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class AdminRequest {
        public string ServiceIdentification;
    }
}
