/*
 * Plain field holder pairing a protocol name with its version.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects
{
    class Protocol
    {
        public string Name;
        public string Version;
    }
}
