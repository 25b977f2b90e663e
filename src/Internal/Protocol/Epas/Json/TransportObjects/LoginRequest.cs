/*
 * Login request body: the date and time, sale software identity, optional terminal data and
 * training flag, operator and shift. It also holds optional _vf_VIM, _vf_POIProxySoftware and
 * gateway credential sections, and _vf_VIM can carry a logger level, location and framework.
 */
using System;
using System.Runtime;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class EpasLoginRequest {
        /// <summary>
        /// DateTime is non-nullable, so it is always written with the converter's date format; an
        /// unset value goes out as DateTime.MinValue.
        /// </summary>
        public DateTime DateTime;
        public EpasSaleSoftware SaleSoftware;
        public SaleTerminalData SaleTerminalData; //Optional
        public bool? TrainingModeFlag; //Optional
        public string OperatorLanguage;
        public string OperatorID;
        public string ShiftNumber;
        public string POISerialNumber; //Optional
        public _vf_VIM _vf_VIM; //Optional
        public _vf_POIProxySoftware _vf_POIProxySoftware; //Optional
        public _vf_Credentials _vf_GatewayLoginCredentials; //Optional
    }

    internal class EpasSaleSoftware {
        public string ManufacturerID;
        public string ApplicationName;
        public string SoftwareVersion;
        public string CertificationCode;
    }

    internal class _vf_VIM {
        public string VimType; //Optional
        public string VimVersion; //Optional
        public TransportVimConfig VimConfig; //Optional
    }

    internal class TransportVimConfig {
        public TransportLogger Logger; //Optional
    }

    internal class TransportLogger {
        public string LogLevel;
        public string LogLocation;
        public string LogFramework;
    }
}
