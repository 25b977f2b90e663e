/*
 * Asks to abort the message named by MessageReference, giving a reason string and optional output
 * to display.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    using Common;

    internal class AbortRequest
    {
        public MessageReference MessageReference;
        public string AbortReason;
        public DisplayOutput DisplayOutput;
    }
}
