/*
 * Holds a terminal's reported capabilities and identity, set through write-only properties and
 * queried through methods.
 */
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Api.TerminalInformation.TerminalConnection;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    internal class VimEpasTerminalInformation
    {
        /// <summary>
        /// Starts empty, so every capability check is false until capabilities are set.
        /// </summary>
        private POICapabilities[] poiCapabilities = new POICapabilities[0];
        private TerminalInformation terminalInformation;

        public POICapabilities[] PoiCapabilities
        {
            set
            {
                poiCapabilities = value;
            }
        }

        public TerminalInformation TerminalInformation
        {
            set
            {
                terminalInformation = value;
            }
        }

        /// <summary>
        /// Linear scan over the array; a null array set through PoiCapabilities makes the foreach
        /// throw.
        /// </summary>
        public bool IsCapabilitySupported(POICapabilities capabilityToCheck)
        {
            foreach (POICapabilities poiCapability in poiCapabilities)
            {
                if (poiCapability == capabilityToCheck)
                {
                    return true;
                }
            }

            return false;
        }

        public string GetTerminalId()
        {
            return terminalInformation.SerialNumber;
        }

        public ConnectionManagementType GetConnectionManagementType()
        {
            // Expects a TCP connection: any other TerminalConnection type throws
            // InvalidCastException, and with no TerminalInformation set it throws
            // NullReferenceException.
            return ((TcpTerminalConnection)terminalInformation.TerminalConnection).ConnectionManagementType;
        }
    }
}
