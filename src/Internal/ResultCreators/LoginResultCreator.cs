/*
 * Turns a login response from the terminal into a public LoginResult or LoginFailureResult, with
 * separate entry points for the Epas and Nexo transport objects, which carry the same data in
 * different shapes. Both success paths fill a LoginResult.Builder with the IDs from the response
 * header and the terminal data from POISystemData, pass enums and optional blocks through private
 * converters, and then append capabilities before Build. The environment and global-status
 * converters throw on values they do not map. The capability and proxy-software converters log and
 * drop bad input instead, so only the former can abort a login result. Failure results come either
 * from the response's ErrorCondition or from values the caller supplies.
 */
using System;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.ResultCreators
{
    internal static class LoginResultCreator
    {        
        /// <summary>
        /// Builds the success result for an Epas login. EcrId and TerminalId come from the response
        /// header, not the request. POISoftware is a single object here, and the manufacturer is
        /// read from ManufacturerID. An unmapped TerminalEnvironment or GlobalStatus throws
        /// ArgumentOutOfRangeException out of this method, so no partial result is returned.
        /// </summary>
        internal static LoginResult CreateEpas(
            MessageHeader requestHeader, EpasLoginRequest loginRequest,
            MessageHeader responseHeader, EpasLoginResponse loginResponse)
        {
            LoginResult.Builder builder = new LoginResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Timestamp(loginResponse.POISystemData.DateTime)                
                .TerminalSoftwareManufacturer(loginResponse.POISystemData.POISoftware.ManufacturerID)
                .TerminalSoftwareName(loginResponse.POISystemData.POISoftware.ApplicationName)
                .TerminalSoftwareVersion(loginResponse.POISystemData.POISoftware.SoftwareVersion)
                .TerminalSoftwareCertificationCode(loginResponse.POISystemData.POISoftware.CertificationCode)                
                .TerminalEnvironment(ToTerminalEnvironment(loginResponse.POISystemData.POITerminalData.TerminalEnvironment, responseHeader))                
                .TerminalSerialNumber(loginResponse.POISystemData.POITerminalData.POISerialNumber)                
                .TerminalPrinterLineLength(ToTerminalPrinterLineLength(loginResponse.POISystemData.POITerminalData._vf_DeviceInfo))
                .TerminalGlobalStatus(ToTerminalGlobalStatus(loginResponse.POISystemData.POIStatus.GlobalStatus, responseHeader))
                .ProxySoftwareInformation(ToProxySoftwareInformation(loginResponse.POISystemData._vf_POIProxySoftware));
            // Capabilities are appended after the fluent chain because each one takes its own
            // builder call. A null capabilities array leaves the result with none.
            AddPOICapabilities(builder, loginResponse.POISystemData.POITerminalData.POICapabilities, responseHeader);
            return builder.Build();
        }        

        /// <summary>
        /// Nexo counterpart of CreateEpas with the same field mapping, except that POISoftware is
        /// an array and the manufacturer comes from ProviderIdentification.
        /// </summary>
        internal static LoginResult CreateNexo(
            MessageHeader requestHeader, NexoLoginRequest loginRequest,
            MessageHeader responseHeader, NexoLoginResponse loginResponse)
        {
            LoginResult.Builder builder = new LoginResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Timestamp(loginResponse.POISystemData.DateTime)                
                .TerminalSoftwareManufacturer(loginResponse.POISystemData.POISoftware[0].ProviderIdentification)
                .TerminalSoftwareName(loginResponse.POISystemData.POISoftware[0].ApplicationName)
                .TerminalSoftwareVersion(loginResponse.POISystemData.POISoftware[0].SoftwareVersion)
                .TerminalSoftwareCertificationCode(loginResponse.POISystemData.POISoftware[0].CertificationCode)                
                .TerminalEnvironment(ToTerminalEnvironment(loginResponse.POISystemData.POITerminalData.TerminalEnvironment, responseHeader))                
                .TerminalSerialNumber(loginResponse.POISystemData.POITerminalData.POISerialNumber)
                .TerminalPrinterLineLength(ToTerminalPrinterLineLength(loginResponse.POISystemData.POITerminalData._vf_DeviceInfo))
                .TerminalGlobalStatus(ToTerminalGlobalStatus(loginResponse.POISystemData.POIStatus.GlobalStatus, responseHeader))
                .ProxySoftwareInformation(ToProxySoftwareInformation(loginResponse.POISystemData._vf_POIProxySoftware));            
            AddPOICapabilities(builder, loginResponse.POISystemData.POITerminalData.POICapabilities, responseHeader);
            return builder.Build();
        }

        /// <summary>
        /// Maps the transport TerminalEnvironment one-to-one onto the public enum. The header is
        /// taken only so that the error can name the terminal and the ECR.
        /// </summary>
        private static TerminalEnvironmentType ToTerminalEnvironment(TerminalEnvironment terminalEnvironment, MessageHeader messageHeader)
        {
            switch (terminalEnvironment)
            {
                case TerminalEnvironment.Attended:
                    return TerminalEnvironmentType.Attended;
                case TerminalEnvironment.SemiAttended:
                    return TerminalEnvironmentType.SemiAttended;
                case TerminalEnvironment.Unattended:
                    return TerminalEnvironmentType.Unattended;
                // Any value outside the three cases, such as an integer cast that the enum does
                // not define, is logged with the TerminalId and EcrId and then thrown. This stops
                // the whole login result from being built.
                default:
                    string errorMessage = string.Format("TerminalId: {0}, EcrId: {1}, Unknown TerminalEnvironment: '{2}'", messageHeader.POIID, messageHeader.SaleID, terminalEnvironment);
                    logger.Error(errorMessage);
                    throw new ArgumentOutOfRangeException(errorMessage);
            }
        }

        /// <summary>
        /// Returns the printer line length only when the device info, its Printer block and
        /// LineLength are all present. Any missing link yields 0, so 0 means "not reported" rather
        /// than a real line width.
        /// </summary>
        private static int ToTerminalPrinterLineLength(_vf_DeviceInfo deviceInfo)
        {
            int lineLength = 0; // Default to zero if no Printer info available
            if (deviceInfo != null && deviceInfo.Printer != null && deviceInfo.Printer.LineLength.HasValue)
            {
                lineLength = deviceInfo.Printer.LineLength.Value;
            }
            return lineLength;
        }

        /// <summary>
        /// Uses the same one-to-one mapping pattern as ToTerminalEnvironment for the four
        /// GlobalStatus values. Anything else is logged with the terminal and ECR IDs and thrown as
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static TerminalGlobalStatusType ToTerminalGlobalStatus(GlobalStatus globalStatus, MessageHeader messageHeader)
        {
            switch (globalStatus)
            {
                case GlobalStatus.OK:
                    return TerminalGlobalStatusType.OK;
                case GlobalStatus.Busy:
                    return TerminalGlobalStatusType.Busy;
                case GlobalStatus.Maintenance:
                    return TerminalGlobalStatusType.Maintenance;
                case GlobalStatus.Unreachable:
                    return TerminalGlobalStatusType.Unreachable;
                default:
                    string errorMessage = string.Format("TerminalId: {0}, EcrId: {1}, Unknown GlobalStatus: '{2}'", messageHeader.POIID, messageHeader.SaleID, globalStatus);
                    logger.Error(errorMessage);
                    throw new ArgumentOutOfRangeException(errorMessage);
            }
        }

        /// <summary>
        /// Converts each capability string and adds only those that map. Unknown strings are
        /// skipped, so one unrecognised value does not fail the login. Duplicate strings reach the
        /// builder as many times as they appear.
        /// </summary>
        private static void AddPOICapabilities(LoginResult.Builder builder, string[] capabilities, MessageHeader messageHeader)
        {
            if (capabilities == null)
            {
                return;
            }
            foreach (string capability in capabilities)
            {
                TerminalCapabilitiesType? terminalCapability = ToTerminalCapability(capability, messageHeader);
                if (terminalCapability.HasValue)
                {
                    builder.AddTerminalCapabilities(terminalCapability.Value);
                }
            }            
        }

        /// <summary>
        /// Parses the string case-insensitively, so "icc" and "ICC" both give POICapabilities.ICC,
        /// and then maps it to the public type. The catch covers both the parse (null, empty or
        /// unknown name) and the inner switch. A numeric string that parses to a value with no case
        /// in that switch also hits the default throw and is logged and turned into null.
        /// </summary>
        private static TerminalCapabilitiesType? ToTerminalCapability(string poiCapability, MessageHeader messageHeader)
        {
            try
            {
                return ToTerminalCapability((POICapabilities)Enum.Parse(typeof(POICapabilities), poiCapability, true));
            }
            catch (Exception)
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Discarding unknown POICapabilities value: '{2}'", messageHeader.POIID, messageHeader.SaleID, poiCapability);
                return null;
            }
        }
        
        /// <summary>
        /// Maps each known POICapabilities member to the public enum member of the same name. Its
        /// default throw is caught by the string overload above.
        /// </summary>
        private static TerminalCapabilitiesType ToTerminalCapability(POICapabilities poiCapability)
        {
            switch (poiCapability)
            {
                case POICapabilities.CashierDisplay:
                    return TerminalCapabilitiesType.CashierDisplay;
                case POICapabilities.CashierError:
                    return TerminalCapabilitiesType.CashierError;
                case POICapabilities.CashierInput:
                    return TerminalCapabilitiesType.CashierInput;
                case POICapabilities.CustomerDisplay:
                    return TerminalCapabilitiesType.CustomerDisplay;
                case POICapabilities.CustomerError:
                    return TerminalCapabilitiesType.CustomerError;
                case POICapabilities.CustomerInput:
                    return TerminalCapabilitiesType.CustomerInput;
                case POICapabilities.PrinterReceipt:
                    return TerminalCapabilitiesType.PrinterReceipt;
                case POICapabilities.PrinterDocument:
                    return TerminalCapabilitiesType.PrinterDocument;
                case POICapabilities.PrinterVoucher:
                    return TerminalCapabilitiesType.PrinterVoucher;
                case POICapabilities.MagStripe:
                    return TerminalCapabilitiesType.MagStripe;
                case POICapabilities.ICC:
                    return TerminalCapabilitiesType.ICC;
                case POICapabilities.EMVContactless:
                    return TerminalCapabilitiesType.EMVContactless;
                case POICapabilities.CashHandling:
                    return TerminalCapabilitiesType.CashHandling;
                case POICapabilities.BarcodeScan:
                    return TerminalCapabilitiesType.BarcodeScan;
                case POICapabilities.ForceOffline:
                    return TerminalCapabilitiesType.ForceOffline;
                case POICapabilities.ChipDecisionOverwrite:
                    return TerminalCapabilitiesType.ChipDecisionOverwrite;
                default:
                    throw new ArgumentOutOfRangeException("poiCapability", "Unknown POICapabilities type");
            }
        }

        /// <summary>
        /// Builds the failure result for an Epas login from the response. The error is derived from
        /// Response.ErrorCondition through TypeConversionUtil.ToError, and the free text comes from
        /// AdditionalResponse.
        /// </summary>
        internal static LoginFailureResult CreateFailureEpas(
            MessageHeader requestHeader, EpasLoginRequest loginRequest,
            MessageHeader responseHeader, EpasLoginResponse loginResponse)
        {
            return new LoginFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Error(TypeConversionUtil.ToError(loginResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(loginResponse.Response.AdditionalResponse)
                .Build();
        }

        /// <summary>
        /// Same as CreateFailureEpas, for the Nexo transport objects.
        /// </summary>
        internal static LoginFailureResult CreateFailureNexo(
            MessageHeader requestHeader, NexoLoginRequest loginRequest,
            MessageHeader responseHeader, NexoLoginResponse loginResponse)
        {
            return new LoginFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Error(TypeConversionUtil.ToError(loginResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(loginResponse.Response.AdditionalResponse)
                .Build();
        }

        /// <summary>
        /// Builds a failure from caller-supplied values instead of a terminal response. The EcrId
        /// comes from the login parameters, and the terminal ID, error and reason are passed in
        /// directly.
        /// </summary>
        internal static LoginFailureResult CreateFailure(FailureErrorType errorType, LoginParameters parameters, string terminalId, string additionalReason)
        {
            return new LoginFailureResult.Builder()
                .EcrId(parameters.EcrId)
                .TerminalId(terminalId)
                .Error(errorType)
                .AdditionalReason(additionalReason)
                .Build();
        }

        /// <summary>
        /// Returns null when the proxy block is absent. It also returns null, after a warning, when
        /// ApplicationName or SoftwareVersion is missing, so the result never carries a half-filled
        /// proxy entry. A missing UpdateFlag becomes false.
        /// </summary>
        private static Ixdara.Vim.Api.Common.ProxySoftwareInformation ToProxySoftwareInformation(_vf_POIProxySoftware poiProxySoftware)
        {
            if (poiProxySoftware == null)
            {
                return null;
            }
            else if (poiProxySoftware.ApplicationName == null || poiProxySoftware.SoftwareVersion == null)
            {
                logger.Warn("Discarding invalid _vf_POIProxySoftware element.");
                return null;
            }
            return new Ixdara.Vim.Api.Common.ProxySoftwareInformation.Builder()
                .ApplicationName(poiProxySoftware.ApplicationName)
                .SoftwareVersion(poiProxySoftware.SoftwareVersion)
                .UpdateFlag(poiProxySoftware?.UpdateFlag ?? false)
                .Build();
        }

        /// <summary>
        /// Shared by every converter in this class. Although it is declared last, the static
        /// initializer runs before any method first reads it. The logger is named after the class's
        /// full type name.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(LoginResultCreator).ToString());
    }
}
