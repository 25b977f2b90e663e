/*
 * Names a device operating system and its version as free-form strings.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.DeviceInfo
{
    internal class DeviceOS
    {
        public string OSName;
        public string OSVersion;
    }
}
