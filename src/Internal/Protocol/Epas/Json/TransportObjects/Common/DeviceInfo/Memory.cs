/*
 * Holds total and free memory as strings, so no unit or numeric format is enforced here.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.DeviceInfo
{
    internal class Memory
    {
        public string TotalMemory;
        public string FreeMemory;
    }
}
