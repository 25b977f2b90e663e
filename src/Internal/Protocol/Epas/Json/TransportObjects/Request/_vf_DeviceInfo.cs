/*
 * Field-only containers describing a device; the top class nests OS, memory, screen and
 * communication objects, and any of these references may be null.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    internal class CommunicationSupport
    {
        public bool? BluetoothSupport;
    }

    internal class DeviceOS
    {
        public string OSName;
        public string OSVersion;
    }

    internal class Memory
    {
        /// <summary>
        /// Sizes here and dimensions in ScreenResolution are strings, so nothing in these classes
        /// enforces a unit or numeric format.
        /// </summary>
        public string TotalMemory;
        public string FreeMemory;
    }

    internal class ScreenResolution
    {
        public string ScreenWidth;
        public string ScreenHeight;
    }

    internal class _vf_DeviceInfo
    {
        public string DeviceManufacturer;
        public string DeviceModel;
        public DeviceOS DeviceOS;
        public Memory Memory;
        public ScreenResolution ScreenResolution;
        public CommunicationSupport CommunicationSupport;
    }
}
