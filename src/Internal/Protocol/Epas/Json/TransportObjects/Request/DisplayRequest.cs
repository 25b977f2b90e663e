/*
 * Sends one or more DisplayOutput items, each with its own device and content.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    using Common;

    internal class DisplayRequest
    {
        public DisplayOutput[] DisplayOutput;
    }
}
