/*
 * Builds barcode-scan input requests in the Epas and Nexo envelopes. Unlike the service-style
 * creators, the header is a device request: it takes a device id from IdGenerator and goes through
 * MessageHeaderCreator.CreateDeviceRequest with the input category. The body asks the barcode
 * scanner for barcode input and passes on the caller's timeout only when it is positive.
 */
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    internal static class InputRequestCreator
    {
        public static EpasSaleToPOIRequest CreateBarcodeScanRequestEpas(TerminalInformation terminalInformation, InputParameters inputParameters)
        {
            EpasSaleToPOIRequest request = new EpasSaleToPOIRequest();
            request.MessageHeader = CreateMessageHeader(terminalInformation, inputParameters);
            request.InputRequest = CreateInputRequestForBarcodeScan(inputParameters);
            return request;
        }

        public static NexoSaleToPOIRequest CreateBarcodeScanRequestNexo(TerminalInformation terminalInformation, InputParameters inputParameters)
        {
            var request = new NexoSaleToPOIRequest();
            request.MessageHeader = CreateMessageHeader(terminalInformation, inputParameters);
            request.InputRequest = CreateInputRequestForBarcodeScan(inputParameters);
            return request;
        }

        /// <summary>
        /// Uses IdType.Device rather than IdType.Service, matching the device-request header built
        /// below.
        /// </summary>
        private static MessageHeader CreateMessageHeader(TerminalInformation terminalInformation, InputParameters inputParameters)
        {
            string deviceId = IdGenerator.NextId(IdType.Device);
            return MessageHeaderCreator.CreateDeviceRequest(terminalInformation.TerminalId, inputParameters.EcrId, deviceId, MessageCategory.Input);
        }

        private static InputRequest CreateInputRequestForBarcodeScan(InputParameters inputParameters)
        {
            InputRequest inputRequest = new InputRequest();
            inputRequest.InputData = new InputData
            {
                Device = Device.BarcodeScanner,
                InfoQualify = InfoQualify.Input,
                InputCommand = InputCommand.Barcode,
            };
            // A timeout of zero or less leaves MaxInputTime unset. For example, 30 is sent as 30,
            // while 0 or -5 send no limit field at all.
            if (inputParameters.TimeoutInSeconds > 0)
            {
                inputRequest.InputData.MaxInputTime = inputParameters.TimeoutInSeconds;
            }

            return inputRequest;
        }
    }
}
