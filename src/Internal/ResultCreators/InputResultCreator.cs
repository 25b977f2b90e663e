using System;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;
using BarcodeType = Ixdara.Vim.Api.Common.BarcodeType;
using Input = Ixdara.Vim.Api.Common.Input;
using InputType = Ixdara.Vim.Api.Common.InputType;

namespace Ixdara.Vim.Internal.ResultCreators
{
    /// <summary>
    /// A creator for the input request result.
    /// </summary>
    internal static class InputResultCreator
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(InputResultCreator).ToString());

        /// <summary>
        /// Builds the success result for an input request; the request header and request are not
        /// read. The device is mandatory, and an unknown device throws from ToInputDeviceType.
        /// </summary>
        internal static Api.Results.InputResult Create(MessageHeader requestHeader, InputRequest inputRequest,
            MessageHeader responseHeader, InputResponse inputResponse)
        {
            var result = new Api.Results.InputResult.Builder()
                .ErcId(responseHeader.SaleID) // mandatory
                .TerminalId(responseHeader.POIID) // mandatory
                .Device(ToInputDeviceType(inputResponse.InputResult, responseHeader)) // mandatory
                .Input(ToInput(inputResponse.InputResult, responseHeader)) // optional
                .Build();

            return result;
        }

        /// <summary>
        /// Convert an input result device to input device type.
        /// </summary>
        /// <param name="inputResult">Input result.</param>
        /// <param name="messageHeader">Message header for logging information.</param>
        /// <returns>Input device type.</returns>
        private static DeviceType ToInputDeviceType(Internal.Protocol.Epas.Json.TransportObjects.InputResult inputResult, MessageHeader messageHeader)
        {
            // inputResult is dereferenced here without a null check, unlike in ToInput, so a
            // response without InputResult fails at this point.
            switch (inputResult.Device)
            {
                case Internal.Protocol.Epas.Json.TransportObjects.Device.CashierInput:
                    {
                        return DeviceType.CashierInput;
                    }
                case Internal.Protocol.Epas.Json.TransportObjects.Device.CustomerInput:
                    {
                        return DeviceType.CustomerInput;
                    }
                case Internal.Protocol.Epas.Json.TransportObjects.Device.BarcodeScanner:
                    {
                        return DeviceType.BarcodeScanner;
                    }
                default:
                    {
                        // Terminal and ECR IDs are included in the message so the log line and
                        // exception can be traced to a specific terminal.
                        String errorMsg = String.Format("TerminalId: {0}, EcrId: {1}, Unknown Device: '{2}'", messageHeader.POIID, messageHeader.SaleID, inputResult.Device);
                        logger.Error(errorMsg);
                        throw new ArgumentException(errorMsg);
                    }
            }
        }

        /// <summary>
        /// Convert an input result input to an input.
        /// </summary>
        /// <param name="inputResult">Input result.</param>
        /// <param name="messageHeader">Message header for logging information.</param>
        /// <returns>An input.</returns>
        private static Input ToInput(Internal.Protocol.Epas.Json.TransportObjects.InputResult inputResult, MessageHeader messageHeader)
        {
            // Returns null when the response has no input, which leaves the optional Input unset
            // on the result.
            if (inputResult == null || inputResult.Input == null)
            {
                return null;
            }

            var input = new Input.Builder()
                .InputType(ToInputType(inputResult.Input.InputCommand))
                .Barcode(ToBarcode(inputResult.Input.OutputBarcode, messageHeader))
                .Build();
            return input;
        }

        /// <summary>
        /// Convert EPAS input command to input type.
        /// </summary>
        /// <param name="inputCommand">EPAS input command.</param>
        /// <returns>An input type.</returns>
        private static InputType ToInputType(InputCommand inputCommand)
        {
            // Barcode is the only supported input type
            return InputType.Barcode;
        }

        /// <summary>
        /// Convert EPAS output barcode to an input barcode.
        /// </summary>
        /// <param name="outputBarcode">EPAS output barcode.</param>
        /// <param name="messageHeader">Message header for logging information.</param>
        /// <returns>An input barcode.</returns>
        public static Barcode ToBarcode(OutputBarcode outputBarcode, MessageHeader messageHeader)
        {
            var barcode = new Barcode.Builder()
                .BarcodeType(ToBarcodeType(outputBarcode.BarcodeType, messageHeader))
                .BarcodeValue(outputBarcode.BarcodeValue)
                .Build();
            return barcode;
        }

        /// <summary>
        /// Convert EPAS barcode type to API barcode type.
        /// </summary>
        /// <param name="barcodeType">EPAS barcode type.</param>
        /// <param name="messageHeader">Message header for logging information.</param>
        /// <returns>API barcode type.</returns>
        private static BarcodeType ToBarcodeType(Internal.Protocol.Epas.Json.TransportObjects.BarcodeType? barcodeType, MessageHeader messageHeader)
        {
            // A null or unmapped barcode type is logged and mapped to Unknown rather than thrown,
            // so the barcode value is still delivered.
            if (barcodeType.HasValue)
            {
                switch (barcodeType.Value)
                {
                    case Internal.Protocol.Epas.Json.TransportObjects.BarcodeType.EAN8:
                        {
                            return BarcodeType.EAN8;
                        }
                    case Internal.Protocol.Epas.Json.TransportObjects.BarcodeType.EAN13:
                        {
                            return BarcodeType.EAN13;
                        }
                    case Internal.Protocol.Epas.Json.TransportObjects.BarcodeType.UPCA:
                        {
                            return BarcodeType.UPCA;
                        }
                    case Internal.Protocol.Epas.Json.TransportObjects.BarcodeType.Code25:
                        {
                            return BarcodeType.Code25;
                        }
                    case Internal.Protocol.Epas.Json.TransportObjects.BarcodeType.Code128:
                        {
                            return BarcodeType.Code128;
                        }
                    case Internal.Protocol.Epas.Json.TransportObjects.BarcodeType.PDF417:
                        {
                            return BarcodeType.PDF417;
                        }
                }
            }
            logger.Error("TerminalId: {0}, EcrId: {1}, Unknown barcode type: '{2}'", messageHeader.POIID, messageHeader.SaleID, barcodeType);
            return BarcodeType.Unknown;
        }


        /// <summary>
        /// Builds the failure result from a terminal response. InputResult, its Response and the
        /// request's InputData must all be non-null, since none is checked.
        /// </summary>
        internal static InputFailureResult CreateFailure(MessageHeader requestHeader, InputRequest inputRequest,
            MessageHeader responseHeader, InputResponse inputResponse)
        {
            var result = new InputFailureResult.Builder()
                .EcrId(responseHeader.SaleID) // mandatory
                .TerminalId(responseHeader.POIID) // mandatory
                .Error(TypeConversionUtil.ToError(inputResponse.InputResult.Response.ErrorCondition, responseHeader)) // mandatory
                .AdditionalReason(inputResponse.InputResult.Response.AdditionalResponse) // optional
                .InputType(ToInputType(inputRequest.InputData.InputCommand)) // mandatory
                .Build();

            return result;
        }


        /// <summary>
        /// Create an input failure response message.
        /// </summary>
        /// <param name="errorType">Error type.</param>
        /// <param name="parameters">Parameters.</param>
        /// <param name="terminalId">Terminal id.</param>
        /// <param name="additionalReason">Additional reason (text to be displayed).</param>
        /// <returns>An input failure response message.</returns>
        internal static InputFailureResult CreateFailure(FailureErrorType errorType, InputParameters parameters, String terminalId, String additionalReason)
        {
            // Builds a failure locally without a terminal response; the input type is copied from
            // the caller's parameters instead of being derived from a command.
            return new InputFailureResult.Builder()
                .EcrId(parameters.EcrId) // mandatory
                .TerminalId(terminalId) // mandatory
                .InputType(parameters.InputType)
                .Error(errorType)
                .AdditionalReason(additionalReason) // optional
                .Build();
        }
    }
}
