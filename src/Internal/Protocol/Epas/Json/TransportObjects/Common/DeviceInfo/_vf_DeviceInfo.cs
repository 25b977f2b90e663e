/*
 * Groups manufacturer and model strings with nested OS, memory, screen, communication and printer
 * records, each a separate reference that may be null.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.DeviceInfo
{
    internal class _vf_DeviceInfo
    {
        public string DeviceManufacturer;
        public string DeviceModel;
        public DeviceOS DeviceOS;
        public Memory Memory;
        public ScreenResolution ScreenResolution;
        public CommunicationSupport CommunicationSupport;
        public Printer Printer;
    }
}
