/*
 * Builds the login service request sent to the terminal from three sources: the caller's
 * LoginParameters, the terminal serial number held since construction, and process-wide
 * configuration and system information from VimGlobal. Create draws a new service id, builds a
 * service header through MessageHeaderCreator, and attaches a LoginRequest assembled from small
 * helpers. Most helpers return null when their source data is absent, so optional parts such as
 * device info, printer, proxy software and gateway credentials are left out of the message. The
 * one hard failure is an unrecognised ECR capability, which throws ArgumentException out of
 * Create.
 */
using System;
using System.Collections.Generic;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Credentials;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Global;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Credentials;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using DeviceInfo = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.DeviceInfo;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators
{
    class LoginRequestCreator
    {
        /// <summary>
        /// A static logger shared by all instances. Besides logging, its Factory is reported to the
        /// terminal as the logging framework in CreateLogger.
        /// </summary>
        private static readonly NLog.Logger logger = LogManager.GetLogger(typeof(LoginRequestCreator).ToString());

        private readonly TerminalInformation terminalInformation;

        public LoginRequestCreator(TerminalInformation terminalInformation)
        {
            this.terminalInformation = terminalInformation;
        }

        public SaleToPOIRequest Create(LoginParameters loginParameters)
        {
            return CreateServiceRequest(loginParameters);
        }

        /// <summary>
        /// The service id comes from IdGenerator's Service sequence, and the ECR id and the
        /// terminal serial fill SaleID and POIID in the header.
        /// </summary>
        private SaleToPOIRequest CreateServiceRequest(LoginParameters loginParameters)
        {
            var serviceId = IdGenerator.NextId(IdType.Service);

            var saleToPoiRequest = new SaleToPOIRequest();
            saleToPoiRequest.MessageHeader = MessageHeaderCreator.CreateServiceRequest(
                terminalInformation.SerialNumber,
                loginParameters.EcrId,
                serviceId,
                MessageCategory.Login);
            // Only the login header gets an explicit ProtocolVersion; the input and logout headers
            // built through MessageHeaderCreator leave it unset.
            saleToPoiRequest.MessageHeader.ProtocolVersion = "2.0";
            saleToPoiRequest.LoginRequest = CreateLoginRequest(loginParameters);

            return saleToPoiRequest;
        }

        /// <summary>
        /// The top-level POISerialNumber and the header's POIID carry the same terminal serial
        /// number.
        /// </summary>
        private LoginRequest CreateLoginRequest(LoginParameters loginParameters)
        {
            return new LoginRequest
            {
                DateTime = DateTime.Now,
                SaleSoftware = CreateSaleSoftware(loginParameters),
                OperatorLanguage = CreateLanguage(loginParameters),
                POISerialNumber = terminalInformation.SerialNumber,
                SaleTerminalData = CreateSaleTerminalData(loginParameters),
                _vf_VIM = CreateVIM(),
                _vf_POIProxySoftware = CreatePoiProxySoftware(loginParameters.ProxySoftwareInformation),
                _vf_GatewayLoginCredentials = CreateGatewayLoginCredentials(loginParameters.GatewayLoginCredentials)
            };
        }
        
        /// <summary>
        /// Identifies this library to the terminal with the fixed type "vim-net", the build-time
        /// version constant and the logging configuration.
        /// </summary>
        private _vf_VIM CreateVIM()
        {
            return new _vf_VIM()
            {
                VimType = "vim-net",
                VimVersion = Internal.Global.BuildGeneratedConfig.VIM_VERSION,
                VimConfig = CreateVimConfig()
            };
        }

        private VimConfig CreateVimConfig()
        {
            return new VimConfig
            {
                Logger = CreateLogger()
            };
        }

        private Json.TransportObjects.Request.Logger CreateLogger()
        {
            // VimGlobal's instance or its Config may be null, in which case LogLevel and
            // LogLocation are sent as empty strings rather than omitted.
            var config = VimGlobal.GetInstance()?.Config;

            return new Json.TransportObjects.Request.Logger
            {
                LogLevel = config?.LogLevel.ToString() ?? "",
                LogLocation = config?.LogLocation ?? "",
                LogFramework = logger.Factory.ToString()
            };
        }

        /// <summary>
        /// Proxy software is optional; without it the _vf_POIProxySoftware field is left null.
        /// </summary>
        private _vf_POIProxySoftware CreatePoiProxySoftware(ProxySoftwareInformation proxySoftwareInformation)
        {
            if (proxySoftwareInformation == null) return null;

            return new _vf_POIProxySoftware()
            {
                ApplicationName = proxySoftwareInformation.ApplicationName,
                SoftwareVersion = proxySoftwareInformation.SoftwareVersion
            };
        }

        /// <summary>
        /// Only UserPassCredentials is translated. Any other Credentials subtype is logged as an
        /// error, and the login goes out without gateway credentials instead of failing.
        /// </summary>
        private _vf_Credentials CreateGatewayLoginCredentials(Credentials loginCredentials)
        {
            if (loginCredentials == null) return null;

            if (loginCredentials is UserPassCredentials)
                return CreatePlaintextUserPassCredentials((UserPassCredentials) loginCredentials);

            logger.Error("Unknown credentials type: {0}", loginCredentials);
            return null;
        }

        /// <summary>
        /// Sends the user id and password as given, under the PlaintextUserPass credentials type.
        /// </summary>
        private _vf_Credentials CreatePlaintextUserPassCredentials(UserPassCredentials loginCredentials)
        {
            return new _vf_Credentials
            {
                CredentialsType = CredentialsType.PlaintextUserPass,
                PlaintextUserPass = new PlaintextUserPass
                {
                    UserID = loginCredentials.UserId,
                    PlaintextPassword = loginCredentials.Password
                }
            };
        }

        /// <summary>
        /// The ECR language is sent to the terminal as the operator language.
        /// </summary>
        private string CreateLanguage(LoginParameters loginParameters)
        {
            var language = loginParameters.EcrLanguage;
            return ToIso639_1String(language);
        }

        /// <summary>
        /// Maps the five known languages to two-letter ISO 639-1 codes; for example, Swedish gives
        /// "sv". Any other value is logged as a warning and sent as its enum name, so a value named
        /// X would be sent as "X".
        /// </summary>
        private string ToIso639_1String(LanguageType language)
        {
            switch (language)
            {
                case LanguageType.English: return "en";
                case LanguageType.Norwegian: return "no";
                case LanguageType.Swedish: return "sv";
                case LanguageType.Danish: return "da";
                case LanguageType.Finnish: return "fi";
            }
            logger.Warn("Unhandled LanguageType: {0}", language);
            return language.ToString();
        }

        /// <summary>
        /// The four software fields are copied from the parameters unchanged, with no check for
        /// missing values.
        /// </summary>
        private SaleSoftware CreateSaleSoftware(LoginParameters loginParameters)
        {
            return new SaleSoftware
            {
                ManufacturerID = loginParameters.SoftwareManufacturer,
                ApplicationName = loginParameters.SoftwareName,
                SoftwareVersion = loginParameters.SoftwareVersion,
                CertificationCode = loginParameters.SoftwareCertification
            };
        }

        /// <summary>
        /// The sale terminal is always declared attended, and the ECR serial comes straight from
        /// the parameters.
        /// </summary>
        private SaleTerminalData CreateSaleTerminalData(LoginParameters loginParameters)
        {
            return new SaleTerminalData
            {
                TerminalEnvironment = TerminalEnvironment.Attended,
                SaleCapabilities = CreateSaleCapabilities(loginParameters.EcrCapabilities),
                _vf_DeviceInfo = CreateDeviceInfo(loginParameters),
                _vf_SaleTerminalSerialNumber = loginParameters.EcrSerial
            };
        }

        /// <summary>
        /// Returns null, which omits device info entirely, when there is no VimGlobal instance or
        /// no system information. Otherwise each sub-object is built by a helper that may itself
        /// return null.
        /// </summary>
        private DeviceInfo._vf_DeviceInfo CreateDeviceInfo(LoginParameters loginParameters)
        {
            DeviceInfo._vf_DeviceInfo deviceInfo = null;
            var systemInformation = VimGlobal.GetInstance()?.SystemInformation;
            if (systemInformation != null)
            {
                deviceInfo = new DeviceInfo._vf_DeviceInfo
                {
                    DeviceManufacturer = systemInformation.DeviceManufacturer,
                    DeviceModel = systemInformation.DeviceModel,
                    DeviceOS = DeviceOs(systemInformation),
                    Memory = Memory(systemInformation),
                    ScreenResolution = ScreenResolution(systemInformation),
                    CommunicationSupport = CommunicationSupport(systemInformation),
                    Printer = Printer(loginParameters)
                };
            }

            return deviceInfo;
        }

        private DeviceInfo.DeviceOS DeviceOs(SystemInformationCollector.SystemInformation systemInformation)
        {
            DeviceInfo.DeviceOS deviceOs = null;
            // Either field is enough: an OS name with no version still yields a DeviceOS whose
            // OSVersion is null.
            if (systemInformation.OsName != null ||
                systemInformation.OsVersion != null)
            {
                deviceOs = new DeviceInfo.DeviceOS
                {
                    OSName = systemInformation.OsName,
                    OSVersion = systemInformation.OsVersion
                };
            }

            return deviceOs;
        }

        private DeviceInfo.Memory Memory(SystemInformationCollector.SystemInformation systemInformation)
        {
            DeviceInfo.Memory memory = null;
            // As with the OS, a single known value is enough to send a Memory block.
            if (systemInformation.TotalMemory != null ||
                systemInformation.FreeMemory != null)
            {
                memory = new DeviceInfo.Memory
                {
                    TotalMemory = systemInformation.TotalMemory,
                    FreeMemory = systemInformation.FreeMemory
                };
            }

            return memory;
        }

        private DeviceInfo.ScreenResolution ScreenResolution(SystemInformationCollector.SystemInformation systemInformation)
        {
            DeviceInfo.ScreenResolution screenResolution = null;
            // Unlike OS and memory, resolution needs both width and height, so a known width with
            // no height sends no resolution.
            if (systemInformation.ScreenSizeWidth != null &&
                systemInformation.ScreenSizeHeight != null)
            {
                screenResolution = new DeviceInfo.ScreenResolution
                {
                    ScreenWidth = systemInformation.ScreenSizeWidth,
                    ScreenHeight = systemInformation.ScreenSizeHeight
                };
            }

            return screenResolution;
        }

        private DeviceInfo.CommunicationSupport CommunicationSupport(SystemInformationCollector.SystemInformation systemInformation)
        {
            DeviceInfo.CommunicationSupport communicationSupport = null;
            // The block is sent only when Bluetooth support is known, whether true or false.
            if (systemInformation.BluetoothSupport.HasValue)
            {
                communicationSupport = new DeviceInfo.CommunicationSupport
                {
                    BluetoothSupport = systemInformation.BluetoothSupport
                };
            }

            return communicationSupport;
        }

        private DeviceInfo.Printer Printer(LoginParameters loginParameters)
        {
            // A line length of zero means no printer, so the Printer block is omitted; any
            // non-zero value is sent as is.
            if (loginParameters.EcrPrinterLineLength == 0) return null;

            return new DeviceInfo.Printer
            {
                LineLength = loginParameters.EcrPrinterLineLength
            };
        }

        private SaleCapabilities[] CreateSaleCapabilities(List<EcrCapabilitiesType> capabilityTypes)
        {
            // An empty list sends no SaleCapabilities at all rather than an empty array. Otherwise
            // the array keeps the list's order and length; for example, [CashierDisplay,
            // PrinterReceipt] becomes a two-element array of the matching values.
            if (capabilityTypes.Count == 0) return null;

            var capabilities = new SaleCapabilities[capabilityTypes.Count];
            int index = 0;
            foreach (var type in capabilityTypes)
            {
                capabilities[index++] = ToSaleCapabilities(type);
            }
            return capabilities;
        }

        /// <summary>
        /// This is a one-to-one mapping, and the names match except TerminalReplication, which
        /// becomes POIReplication.
        /// </summary>
        private SaleCapabilities ToSaleCapabilities(EcrCapabilitiesType type)
        {
            switch (type)
            {
                case EcrCapabilitiesType.CashierStatus: return SaleCapabilities.CashierStatus;
                case EcrCapabilitiesType.CashierError: return SaleCapabilities.CashierError;
                case EcrCapabilitiesType.CashierDisplay: return SaleCapabilities.CashierDisplay;
                case EcrCapabilitiesType.TerminalReplication: return SaleCapabilities.POIReplication;
                case EcrCapabilitiesType.CashierInput: return SaleCapabilities.CashierInput;
                case EcrCapabilitiesType.CustomerDisplay: return SaleCapabilities.CustomerDisplay;
                case EcrCapabilitiesType.CustomerError: return SaleCapabilities.CustomerError;
                case EcrCapabilitiesType.CustomerInput: return SaleCapabilities.CustomerInput;
                case EcrCapabilitiesType.PrinterReceipt: return SaleCapabilities.PrinterReceipt;
                case EcrCapabilitiesType.PrinterDocument: return SaleCapabilities.PrinterDocument;
                case EcrCapabilitiesType.SignatureCapture: return SaleCapabilities.SignatureCapture;
                case EcrCapabilitiesType.SignatureVerification: return SaleCapabilities.SignatureVerification;
                // An unlisted value is logged and thrown as ArgumentException, which propagates
                // out of Create and stops the whole login request from being built.
                default:
                    var message = "Unknown sale capability: " + type.ToString();
                    logger.Error(message);
                    throw new ArgumentException(message);
            }
        }
    }
}
