/*
 * Holds screen width and height as strings, leaving their format and units to whoever fills them.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.DeviceInfo
{
    internal class ScreenResolution
    {
        public string ScreenWidth;
        public string ScreenHeight;
    }
}
