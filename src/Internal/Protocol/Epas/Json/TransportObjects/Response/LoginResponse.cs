/*
 * Login response body plus the types that POISystemData and POIStatus build on: software identity
 * strings, the terminal profile, and cash handling devices with counts per coin or bill value.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{

    internal class CoinsOrBills
    {
        /// <summary>
        /// A double, not a decimal, so DecimalFormatConverter does not format it.
        /// </summary>
        public double? UnitValue;
        public int? Number;
    }

    internal class CashHandlingDevice
    {
        public bool? CashHandlingOKFlag;
        public string Currency;
        public CoinsOrBills[] CoinsOrBills;
    }

    internal class POIProfile
    {
        public GenericProfile? GenericProfile;
        /// <summary>
        /// Service profiles are plain strings, not enum values.
        /// </summary>
        public string[] ServiceProfiles;
    }


    internal class POISoftware
    {
        public string ManufacturerID;
        public string ApplicationName;
        public string SoftwareVersion;
        public string CertificationCode;
    }

    internal class LoginResponse
    {
        public Response Response;
        public POISystemData POISystemData;
    }
}
