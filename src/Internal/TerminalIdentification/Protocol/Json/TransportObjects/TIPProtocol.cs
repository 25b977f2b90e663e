/*
 * Protocol name and version pair, used in both the identification request and the response.
 */
using System;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects
{
    internal class TIPProtocol
    {
        public String Name;
        public String Version;
    }
}
