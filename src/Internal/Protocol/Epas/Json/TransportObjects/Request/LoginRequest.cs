/*
 * Describes a login. LoginRequest carries the time, sale software and terminal data, operator and
 * shift details and the POI serial number. It also holds nested records for the VIM with its
 * logger configuration, the proxy software and the gateway credentials.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    using System;
    using Common;
    using Common.Credentials;

    internal class LoginRequest
    {
        /// <summary>
        /// Non-nullable, so it holds DateTime.MinValue when not set.
        /// </summary>
        public DateTime DateTime;
        public SaleSoftware SaleSoftware;
        public SaleTerminalData SaleTerminalData;
        public bool? TrainingModeFlag;
        public string OperatorLanguage;
        public string OperatorID;
        public string ShiftNumber;
        public string POISerialNumber;

        public _vf_VIM _vf_VIM;
        public _vf_POIProxySoftware _vf_POIProxySoftware;
        /// <summary>
        /// May carry a plaintext password through _vf_Credentials.PlaintextUserPass.
        /// </summary>
        public _vf_Credentials _vf_GatewayLoginCredentials;
    }

    internal class SaleSoftware
    {
        public string ManufacturerID;
        public string ApplicationName;
        public string SoftwareVersion;
        public string CertificationCode;
    }

    internal class _vf_VIM
    {
        public string VimType;
        public string VimVersion;
        public VimConfig VimConfig;
    }

    internal class VimConfig
    {
        public Logger Logger;
    }

    internal class Logger
    {
        public string LogLevel;
        public string LogLocation;
        public string LogFramework;
    }
}
