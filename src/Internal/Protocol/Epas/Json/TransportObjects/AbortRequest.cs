/*
 * Abort request body: the referenced message, a reason and optional display output.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class AbortRequest {
        public MessageReference MessageReference;
        public string AbortReason;
        public DisplayOutput DisplayOutput; //Optional
    }
}
