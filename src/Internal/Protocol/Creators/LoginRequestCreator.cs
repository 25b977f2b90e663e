/*
 * Builds the login request that opens a session with a payment terminal, in three wire flavours
 * (Epas, Nexo and Gpa) that share one set of private helpers. Each public Create method makes a
 * login-category service header with a fresh service id, attaches a login body and then stamps a
 * protocol version on the header. The body gathers sale software details, the operator language,
 * the terminal serial, the sale terminal data, this library's own version and log settings, an
 * optional proxy software block and optional gateway credentials. Optional parts become null
 * instead of empty objects when their inputs are missing, while an unmapped sale capability aborts
 * the whole build with an exception.
 */
using System;
using System.Collections.Generic;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Credentials;
using Ixdara.Vim.Api.Configuration;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Global;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.SystemInformationCollector;
using Logger = NLog.Logger;
using VimConfig = Ixdara.Vim.Api.Configuration.VimConfig;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    internal static class LoginRequestCreator
    {
        /// <summary>
        /// Shared by all static methods for the warnings and errors raised while mapping
        /// parameters; named after the type's full name.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof (LoginRequestCreator).ToString());

        /// <summary>
        /// The Epas request is the only flavour whose header version comes from the terminal
        /// instead of a fixed value.
        /// </summary>
        public static EpasSaleToPOIRequest CreateEpas(VimConfig vimConfig,
            SystemInformation systemInformation,
            TerminalInformation terminalInformation,
            LoginParameters loginParameters)
        {
            EpasSaleToPOIRequest request = new EpasSaleToPOIRequest();
            request.MessageHeader = CreateMessageHeader(terminalInformation, loginParameters);
            request.LoginRequest = CreateLoginRequestEpas(vimConfig, systemInformation, terminalInformation, loginParameters);
            // Runs after CreateMessageHeader because the header creator does not set
            // ProtocolVersion.
            request.MessageHeader.ProtocolVersion =  terminalInformation.ProtocolVersion;
            return request;
        }
        
        
        /// <summary>
        /// Same header as the Epas flavour, but the body carries the sale software as an array and
        /// the header version is fixed.
        /// </summary>
        public static NexoSaleToPOIRequest CreateNexo(VimConfig vimConfig,
            SystemInformation systemInformation,
            TerminalInformation terminalInformation,
            LoginParameters loginParameters)
        {
            NexoSaleToPOIRequest request = new NexoSaleToPOIRequest();
            request.MessageHeader = CreateMessageHeader(terminalInformation, loginParameters);
            request.LoginRequest = CreateLoginRequestNexo(vimConfig, systemInformation, terminalInformation, loginParameters);
            // Fixed version string for this flavour, ignoring terminalInformation.ProtocolVersion.
            request.MessageHeader.ProtocolVersion = "3.1";
            return request;
        }
        
        
        /// <summary>
        /// Gpa requests take their login body from the Nexo builder, so any change to
        /// CreateLoginRequestNexo changes the Gpa request too.
        /// </summary>
        public static GpaSaleToPOIRequest CreateGpa(VimConfig vimConfig,
            SystemInformation systemInformation,
            TerminalInformation terminalInformation,
            LoginParameters loginParameters)
        {
            GpaSaleToPOIRequest request = new GpaSaleToPOIRequest();
            request.MessageHeader = CreateMessageHeader(terminalInformation, loginParameters);
            request.LoginRequest = CreateLoginRequestNexo(vimConfig, systemInformation, terminalInformation, loginParameters);
            request.MessageHeader.ProtocolVersion = "3.1";
            return request;
        }
        

        /// <summary>
        /// Every call draws a new service id, so two requests built from the same inputs still
        /// carry different ids.
        /// </summary>
        private static MessageHeader CreateMessageHeader(TerminalInformation terminalInformation, 
            LoginParameters loginParameters)
        {
            // The terminal id goes into POIID and the ECR id into SaleID in the header that
            // MessageHeaderCreator builds.
            string serviceId= IdGenerator.NextId(IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest(
                    terminalInformation.TerminalId, loginParameters.EcrId, serviceId, MessageCategory.Login
            );
        }

        /// <summary>
        /// The timestamp is the local clock at build time, not at send time.
        /// </summary>
        private static EpasLoginRequest CreateLoginRequestEpas(VimConfig vimConfig, 
            SystemInformation systemInformation,
            TerminalInformation terminalInformation, 
            LoginParameters loginParameters)
        {
            return new EpasLoginRequest
            {
                DateTime = DateTime.Now,
                SaleSoftware = CreateSaleSoftwareEpas(loginParameters),
                OperatorLanguage = CreateLanguage(loginParameters),
                POISerialNumber = terminalInformation.SerialNumber,
                SaleTerminalData = CreateSaleTerminalData(systemInformation, loginParameters),
                _vf_VIM = CreateVIM(vimConfig),
                _vf_POIProxySoftware = CreatePoiProxySoftware(loginParameters.ProxySoftwareInformation),
                _vf_GatewayLoginCredentials = CreateGatewayLoginCredentials(loginParameters.GatewayLoginCredentials)
            };
        }

        /// <summary>
        /// The Epas form sends the manufacturer as ManufacturerID, where the Nexo form uses
        /// ProviderIdentification for the same value.
        /// </summary>
        private static EpasSaleSoftware CreateSaleSoftwareEpas(LoginParameters loginParameters)
        {
            return new EpasSaleSoftware
            {
                ManufacturerID = loginParameters.SoftwareManufacturer,
                ApplicationName =  loginParameters.SoftwareName,
                SoftwareVersion = loginParameters.SoftwareVersion,
                CertificationCode = loginParameters.SoftwareCertification
            };
        }

        /// <summary>
        /// Matches the Epas body field for field except that SaleSoftware is a one-element array.
        /// </summary>
        private static NexoLoginRequest CreateLoginRequestNexo(VimConfig vimConfig,
            SystemInformation systemInformation, TerminalInformation terminalInformation, LoginParameters loginParameters)
        {
            return new NexoLoginRequest
            {
                DateTime = DateTime.Now,
                SaleSoftware = CreateSaleSoftwareNexo(loginParameters),
                OperatorLanguage = CreateLanguage(loginParameters),
                POISerialNumber = terminalInformation.SerialNumber,
                SaleTerminalData = CreateSaleTerminalData(systemInformation, loginParameters),
                _vf_VIM = CreateVIM(vimConfig),
                _vf_POIProxySoftware = CreatePoiProxySoftware(loginParameters.ProxySoftwareInformation),
                _vf_GatewayLoginCredentials = CreateGatewayLoginCredentials(loginParameters.GatewayLoginCredentials)
            };
        }

        private static NexoSaleSoftware[] CreateSaleSoftwareNexo(LoginParameters loginParameters)
        {
            return new[]
            {
                new NexoSaleSoftware
                {
                    ProviderIdentification = loginParameters.SoftwareManufacturer,
                    ApplicationName = loginParameters.SoftwareName,
                    SoftwareVersion = loginParameters.SoftwareVersion,
                    CertificationCode = loginParameters.SoftwareCertification
                }
            };
        }

        /// <summary>
        /// VimType is a fixed tag for this implementation, and the version comes from
        /// BuildGeneratedConfig, so the terminal learns which library build logged in.
        /// </summary>
        private static _vf_VIM CreateVIM(VimConfig vimConfig)
        {
            return new _vf_VIM
            {
                VimType = "vim-net",
                VimVersion = BuildGeneratedConfig.VimVersion,
                VimConfig = CreateVimConfig(vimConfig)
            };
        }

        private static TransportVimConfig CreateVimConfig(VimConfig vimConfig)
        {
            return new TransportVimConfig
            {
                Logger = CreateLogger(vimConfig)
            };
        }

        /// <summary>
        /// A null vimConfig yields empty strings for level and location instead of an exception,
        /// because the null-conditional operator stops the chain before the null-coalescing
        /// fallback applies.
        /// </summary>
        private static TransportLogger CreateLogger(VimConfig vimConfig)
        {
            return new TransportLogger()
            {
                LogLevel = vimConfig?.LogLevel.ToString() ?? "",
                LogLocation = vimConfig?.LogLocation ?? "",
                LogFramework = logger.Factory.ToString()
            };
        }

        /// <summary>
        /// Without proxy information the block is null, which leaves the proxy field of the login
        /// body unset.
        /// </summary>
        private static _vf_POIProxySoftware CreatePoiProxySoftware(ProxySoftwareInformation proxySoftwareInformation)
        {
            if (proxySoftwareInformation == null)
            {
                return null;
            }
            return new _vf_POIProxySoftware
            {
                ApplicationName = proxySoftwareInformation.ApplicationName,
                SoftwareVersion = proxySoftwareInformation.SoftwareVersion
            };
        }
        
        /// <summary>
        /// Only user and password credentials can be turned into a transport object; null input
        /// yields null without a log entry.
        /// </summary>
        private static _vf_Credentials CreateGatewayLoginCredentials(Credentials loginCredentials)
        {
            if (loginCredentials == null)
            {
                return null;
            }
            if (loginCredentials is UserPassCredentials userPassCredentials)
            {
                return CreatePlaintextUserPassCredentials(userPassCredentials);
            }
            
            // Any other credential type is logged and dropped, so the login still goes out, only
            // without gateway credentials.
            logger.Error("Unknown credentials type: {0}", loginCredentials);
            return null;
        }

        /// <summary>
        /// The password is copied as given into the transport object and is marked as plaintext
        /// through CredentialsType.
        /// </summary>
        private static _vf_Credentials CreatePlaintextUserPassCredentials(UserPassCredentials loginCredentials)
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

        private static string CreateLanguage(LoginParameters loginParameters)
        {
            return ToIso639_1String(loginParameters.EcrLanguage);
        }

        /// <summary>
        /// Maps each of the five listed languages to its two-letter ISO 639-1 code; for example
        /// Swedish becomes "sv".
        /// </summary>
        private static string ToIso639_1String(LanguageType language)
        {
            string isoCode;
            switch (language)
            {
                case LanguageType.English:
                    isoCode = "en";
                    break;
                case LanguageType.Norwegian:
                    isoCode = "no";
                    break;
                case LanguageType.Swedish:
                    isoCode = "sv";
                    break;
                case LanguageType.Danish:
                    isoCode = "da";
                    break;
                case LanguageType.Finnish:
                    isoCode = "fi";
                    break;
                // Any other value is logged as a warning and sent as its enum name, so the
                // terminal receives a string that is not a two-letter code.
                default:
                    logger.Warn("Unhandled LanguageType: {0}", language);
                    isoCode = language.ToString();
                    break;
            }
            return isoCode;
        }

        /// <summary>
        /// The terminal environment is always reported as attended, whatever the parameters say.
        /// </summary>
        private static SaleTerminalData CreateSaleTerminalData(SystemInformation systemInformation, LoginParameters loginParameters)
        {
            return new SaleTerminalData
            {
                TerminalEnvironment = TerminalEnvironment.Attended,
                SaleCapabilities = CreateSaleCapabilities(loginParameters.EcrCapabilities),
                _vf_DeviceInfo = CreateDeviceInfo(systemInformation,loginParameters),
                _vf_SaleTerminalSerialNumber = loginParameters.EcrSerial
            };
        }

        /// <summary>
        /// Returns null when no system information was collected. Otherwise each sub-block is built
        /// only from the fields that are present, except Printer, which depends only on
        /// loginParameters.
        /// </summary>
        private static _vf_DeviceInfo CreateDeviceInfo( SystemInformation systemInformation,LoginParameters loginParameters)
        {
            _vf_DeviceInfo deviceInfo = null;
            if (systemInformation != null)
            {
                deviceInfo = new _vf_DeviceInfo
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

        /// <summary>
        /// Either the OS name or the OS version is enough to build the block, and the missing one
        /// stays null.
        /// </summary>
        private static DeviceOS DeviceOs(SystemInformation systemInformation)
        {
            DeviceOS deviceOs = null;
            if (systemInformation.OsName != null || systemInformation.OsVersion != null)
            {
                deviceOs = new DeviceOS
                {
                    OSName = systemInformation.OsName,
                    OSVersion = systemInformation.OsVersion
                };
            }
            return deviceOs;
        }

        /// <summary>
        /// As with the OS block, either total or free memory is enough to build the block.
        /// </summary>
        private static Memory Memory(SystemInformation systemInformation)
        {
            Memory memory = null;
            if (systemInformation.TotalMemory != null || systemInformation.FreeMemory != null)
            {
                memory = new Memory
                {
                    TotalMemory = systemInformation.TotalMemory,
                    FreeMemory =  systemInformation.FreeMemory
                };
            }
            return memory;
        }

        /// <summary>
        /// Unlike the OS and memory blocks, this one needs both width and height, so a width
        /// without a height gives null.
        /// </summary>
        private static ScreenResolution ScreenResolution(SystemInformation systemInformation)
        {
            ScreenResolution resolution = null;
            if (systemInformation.ScreenSizeWidth != null && systemInformation.ScreenSizeHeight != null)
            {
                resolution = new ScreenResolution
                {
                    ScreenWidth =  systemInformation.ScreenSizeWidth,
                    ScreenHeight = systemInformation.ScreenSizeHeight,
                };
            }
            return resolution;
        }

        /// <summary>
        /// The block exists only when Bluetooth support is known; a known false is still sent.
        /// </summary>
        private static CommunicationSupport CommunicationSupport(SystemInformation systemInformation)
        {
            CommunicationSupport communicationSupport = null;
            if (systemInformation.BluetoothSupport.HasValue)
            {
                communicationSupport = new CommunicationSupport
                {
                    BluetoothSupport = systemInformation.BluetoothSupport
                };
            }
            return communicationSupport;
        }

        /// <summary>
        /// Returns null when there is nothing to report, that is a line length of 0 with the
        /// merchant flag true. With a length of 42 and the flag true it yields a Printer whose
        /// LineLength is 42 and whose flag is left unset.
        /// </summary>
        private static Printer Printer(LoginParameters loginParameters)
        {
            Printer printer = null;
            if (loginParameters.EcrPrinterLineLength != 0 || 
                !loginParameters.PrintMerchantInformationFlag)
            {
                printer = new Printer();
                
                // A negative length passes the outer test but is not copied, so the Printer then
                // carries no LineLength.
                if (loginParameters.EcrPrinterLineLength > 0)
                {
                    printer.LineLength = loginParameters.EcrPrinterLineLength;
                }

                // The flag is only ever written as false, so a true value is conveyed by leaving
                // the field unset.
                if (!loginParameters.PrintMerchantInformationFlag)
                {
                    printer.PrintMerchantInformationFlag = false;
                }
            }
            return printer;
        }


        /// <summary>
        /// Expects a non-null list; an empty one yields null so that no capability array is sent.
        /// The array keeps the order of the input list, and duplicates are copied as they are.
        /// </summary>
        private static SaleCapabilities[] CreateSaleCapabilities(List<EcrCapabilitiesType> capabilityTypes)
        {
            if (capabilityTypes.Count == 0)
            {
                return null;
            }

            SaleCapabilities[] saleCapabilities = new SaleCapabilities[capabilityTypes.Count];
            int i = 0;
            foreach (EcrCapabilitiesType type in capabilityTypes)
            {
                saleCapabilities[i++] = ToSaleCapabilities(type);
            }
            return saleCapabilities;
        }

        /// <summary>
        /// Maps one to one by name except TerminalReplication, which the protocol calls
        /// POIReplication.
        /// </summary>
        private static SaleCapabilities ToSaleCapabilities(EcrCapabilitiesType type)
        {
            SaleCapabilities saleCapabilities;
            switch (type)
            {
                case EcrCapabilitiesType.CashierStatus:
                    saleCapabilities = SaleCapabilities.CashierStatus;
                    break;
                case EcrCapabilitiesType.CashierError:
                    saleCapabilities = SaleCapabilities.CashierError;
                    break;
                case EcrCapabilitiesType.CashierDisplay:
                    saleCapabilities = SaleCapabilities.CashierDisplay;
                    break;
                case EcrCapabilitiesType.TerminalReplication:
                    saleCapabilities = SaleCapabilities.POIReplication;
                    break;
                case EcrCapabilitiesType.CashierInput:
                    saleCapabilities = SaleCapabilities.CashierInput;
                    break;
                case EcrCapabilitiesType.CustomerDisplay:
                    saleCapabilities = SaleCapabilities.CustomerDisplay;
                    break;
                case EcrCapabilitiesType.CustomerError:
                    saleCapabilities = SaleCapabilities.CustomerError;
                    break;
                case EcrCapabilitiesType.CustomerInput:
                    saleCapabilities = SaleCapabilities.CustomerInput;
                    break;
                case EcrCapabilitiesType.PrinterReceipt:
                    saleCapabilities = SaleCapabilities.PrinterReceipt;
                    break;
                case EcrCapabilitiesType.PrinterDocument:
                    saleCapabilities = SaleCapabilities.PrinterDocument;
                    break;
                case EcrCapabilitiesType.SignatureCapture:
                    saleCapabilities = SaleCapabilities.SignatureCapture;
                    break;
                case EcrCapabilitiesType.SignatureVerification:
                    saleCapabilities = SaleCapabilities.SignatureVerification;
                    break;
                // An unmapped capability throws after logging, which stops the whole login request
                // from being built rather than dropping that entry.
                default:
                {
                    string errmsg = string.Format("Unknown sale capability: '{0}'", type);
                    logger.Error(errmsg);
                    throw new ArgumentException(errmsg);
                }
            }
            return saleCapabilities;
        }
    }
}
