/*
 * Terminal system data that a login returns: the terminal's date and time, software, terminal
 * data, status and a proxy software extension. POIStatus is also used by DiagnosisResponse.
 */
using System;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class POIStatus
    {
        /// <summary>
        /// The overall status, with a separate nullable OK flag for each component, each of which
        /// is null when absent.
        /// </summary>
        public GlobalStatus GlobalStatus;
        public bool? SecurityOKFlag;
        public bool? PEDOKFlag;
        public bool? CardReaderOKFlag;
        public bool? PrinterOKFlag;
        public bool? CommunicationOKFlag;
        public CashHandlingDevice[] CashHandlingDevice;
        public bool? FraudPreventionFlag;
    }
    internal class POISystemData
    {
        /// <summary>
        /// Not nullable, so a missing value parses as default(DateTime).
        /// </summary>
        public DateTime DateTime;
        public POISoftware POISoftware;
        public POITerminalData POITerminalData;
        public POIStatus POIStatus;
        public _vf_POIProxySoftware _vf_POIProxySoftware;
    }
    internal class POITerminalData
    {
        public TerminalEnvironment TerminalEnvironment;
        /// <summary>
        /// Capabilities are plain strings, not enum values.
        /// </summary>
        public string[] POICapabilities;
        public POIProfile POIProfile;
        public string POISerialNumber;
        public Common.DeviceInfo._vf_DeviceInfo _vf_DeviceInfo;
    }
}
