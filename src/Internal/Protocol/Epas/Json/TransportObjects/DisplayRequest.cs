/*
 * Display request body holding an array of display outputs.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class DisplayRequest {
        public DisplayOutput[] DisplayOutput;
    }
}
