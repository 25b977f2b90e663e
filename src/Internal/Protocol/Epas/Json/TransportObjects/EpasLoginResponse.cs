/*
 * Transport classes for a login response from the terminal. Response is required, and
 * POISystemData is optional. When present, POISystemData must carry the date and time, the
 * software description and the status, while terminal data and proxy software are optional.
 * POIStatus requires only GlobalStatus; each per-component flag is nullable, and null means the
 * flag was not reported. Cash-handling devices list coin and bill units with optional counts.
 */
using Newtonsoft.Json;
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class CashHandlingDevice
    {
        /// <summary>
        /// Nullable flag; null means the device did not report its state.
        /// </summary>
        [JsonProperty(PropertyName = "CashHandlingOKFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? CashHandlingOKFlag;

        [JsonProperty(PropertyName = "Currency", NullValueHandling = NullValueHandling.Ignore)]
        public string Currency;

        /// <summary>
        /// One entry per coin or bill unit. Each entry has an optional unit value and an optional
        /// count.
        /// </summary>
        [JsonProperty(PropertyName = "CoinsOrBills", NullValueHandling = NullValueHandling.Ignore)]
        public CoinsOrBills[] CoinsOrBills;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class CoinsOrBills
    {
        /// <summary>
        /// Held as double, not decimal like the amounts elsewhere; both members are left out when
        /// null.
        /// </summary>
        [JsonProperty(PropertyName = "UnitValue", NullValueHandling = NullValueHandling.Ignore)]
        public double? UnitValue;

        [JsonProperty(PropertyName = "Number", NullValueHandling = NullValueHandling.Ignore)]
        public int? Number;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class EpasLoginResponse
    {
        /// <summary>
        /// Required outcome of the login.
        /// </summary>
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        /// <summary>
        /// The system data has no Required or null setting, so a login response without it still
        /// deserializes, with this field null.
        /// </summary>
        [JsonProperty(PropertyName = "POISystemData")]
        public EpasPOISystemData POISystemData;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class EpasPOISoftware
    {
        /// <summary>
        /// Manufacturer, application name and software version are all required strings.
        /// </summary>
        [JsonProperty(PropertyName = "ManufacturerID", Required = Required.Always)]
        public string ManufacturerID;

        [JsonProperty(PropertyName = "ApplicationName", Required = Required.Always)]
        public string ApplicationName;

        [JsonProperty(PropertyName = "SoftwareVersion", Required = Required.Always)]
        public string SoftwareVersion;

        /// <summary>
        /// Optional certification code, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "CertificationCode", NullValueHandling = NullValueHandling.Ignore)]
        public string CertificationCode;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class EpasPOISystemData
    {
        /// <summary>
        /// Required terminal date and time, read into a DateTime.
        /// </summary>
        [JsonProperty(PropertyName = "DateTime", Required = Required.Always)]
        public DateTime DateTime;

        [JsonProperty(PropertyName = "POISoftware", Required = Required.Always)]
        public EpasPOISoftware POISoftware;

        [JsonProperty(PropertyName = "POITerminalData", NullValueHandling = NullValueHandling.Ignore)]
        public POITerminalData POITerminalData;

        /// <summary>
        /// Status block that is required whenever system data is present.
        /// </summary>
        [JsonProperty(PropertyName = "POIStatus", Required = Required.Always)]
        public POIStatus POIStatus;

        /// <summary>
        /// The JSON name POIProxySoftware is mapped to the _vf_POIProxySoftware field.
        /// </summary>
        [JsonProperty(PropertyName = "POIProxySoftware", NullValueHandling = NullValueHandling.Ignore)]
        public _vf_POIProxySoftware _vf_POIProxySoftware;
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class POIProfile
    {
        /// <summary>
        /// Nullable enum, so a profile can omit its generic profile code.
        /// </summary>
        [JsonProperty(PropertyName = "GenericProfile", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(EpasCodeTransportConverter<GenericProfile>))]
        public GenericProfile? GenericProfile;

        /// <summary>
        /// Service profile names are kept as raw strings.
        /// </summary>
        [JsonProperty(PropertyName = "ServiceProfiles", NullValueHandling = NullValueHandling.Ignore)]
        public string[] ServiceProfiles;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class POIStatus
    {
        /// <summary>
        /// The only required member of the status. All component flags below are optional.
        /// </summary>
        [JsonProperty(PropertyName = "GlobalStatus", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<GlobalStatus>))]
        public GlobalStatus GlobalStatus;

        [JsonProperty(PropertyName = "SecurityOKFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? SecurityOKFlag;

        [JsonProperty(PropertyName = "PEDOKFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? PEDOKFlag;

        [JsonProperty(PropertyName = "CardReaderOKFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? CardReaderOKFlag;

        [JsonProperty(PropertyName = "PrinterOKFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? PrinterOKFlag;

        [JsonProperty(PropertyName = "CommunicationOKFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? CommunicationOKFlag;

        /// <summary>
        /// Array of cash-handling devices, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "CashHandlingDevice", NullValueHandling = NullValueHandling.Ignore)]
        public CashHandlingDevice[] CashHandlingDevice;

        [JsonProperty(PropertyName = "FraudPreventionFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? FraudPreventionFlag;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class POITerminalData
    {
        [JsonProperty(PropertyName = "TerminalEnvironment", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(EpasCodeTransportConverter<TerminalEnvironment>))]
        public TerminalEnvironment TerminalEnvironment;

        /// <summary>
        /// Capabilities are kept as raw strings, not as enum values.
        /// </summary>
        [JsonProperty(PropertyName = "POICapabilities", NullValueHandling = NullValueHandling.Ignore)]
        public string[] POICapabilities;

        [JsonProperty(PropertyName = "POIProfile", NullValueHandling = NullValueHandling.Ignore)]
        public POIProfile POIProfile;

        [JsonProperty(PropertyName = "POISerialNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string POISerialNumber;

        /// <summary>
        /// The JSON name DeviceInfo is mapped to the _vf_DeviceInfo field.
        /// </summary>
        [JsonProperty(PropertyName = "DeviceInfo", NullValueHandling = NullValueHandling.Ignore)]
        public _vf_DeviceInfo _vf_DeviceInfo;
    }
}
