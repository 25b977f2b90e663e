/*
 * Plain field holder pairing a sub-device type with its ID.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects
{
    class SubDevice
    {
        public Type Type;
        public string ID;
    } 
}
