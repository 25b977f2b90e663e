/*
 * Request body for terminal identification; its public fields name the terminal, one protocol and
 * the list of supported protocols, and it has no logic.
 */
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects
{
    internal class POIIdentificationRequest
    {
        public POITerminal POITerminal;
        public TIPProtocol Protocol;
        public TIPProtocol[] SupportedProtocols;
    }
}
