/*
 * Terminal description with serial number, ID and an array of sub-devices, each given by a type
 * and an ID string.
 */
using System;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects
{
    internal class POITerminal
    {
        public String POISerialNumber;
        public String POIID;
        public TIPSubDevice[] SubDevice;
    }

    internal class TIPSubDevice
    {
        public TIPSubDeviceType Type;
        public String ID;
    }
}
