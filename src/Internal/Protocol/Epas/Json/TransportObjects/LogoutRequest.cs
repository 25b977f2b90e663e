/*
 * Logout request with no fields; it serialises as an empty JSON object.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class LogoutRequest {
    }
}
