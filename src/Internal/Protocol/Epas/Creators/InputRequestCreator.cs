/*
 * Builds the device-class request that asks the terminal to scan a barcode. The public method
 * pairs a header from MessageHeaderCreator with an InputRequest whose InputData names the barcode
 * scanner and the barcode command. The terminal serial number captured at construction becomes the
 * header's POIID, and each call draws a fresh device id.
 */
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators
{
    class InputRequestCreator
    {
        private readonly TerminalInformation terminalInformation;

        public InputRequestCreator(TerminalInformation terminalInformation)
        {
            this.terminalInformation = terminalInformation;
        }

        public SaleToPOIRequest CreateBarcodeScanRequest(InputParameters inputParameters)
        {
            var request = new SaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(inputParameters),
                InputRequest = CreateInputRequestForBarcodeScan(inputParameters)
            };

            return request;
        }

        private InputRequest CreateInputRequestForBarcodeScan(InputParameters inputParameters)
        {
            var inputRequest = new InputRequest
            {
                InputData = new InputData
                {
                    Device = Device.BarcodeScanner,
                    InfoQualify = InfoQualify.Input,
                    InputCommand = InputCommand.Barcode
                }
            };
            // Only a positive timeout is sent; zero or a negative value leaves MaxInputTime unset,
            // so the request carries no input time limit.
            if (inputParameters.TimeoutInSeconds > 0)
            {
                inputRequest.InputData.MaxInputTime = inputParameters.TimeoutInSeconds;
            }

            return inputRequest;
        }

        private MessageHeader CreateMessageHeader(InputParameters inputParameters)
        {
            // Each request gets a new id of the Device kind, which goes into the header's DeviceID
            // rather than ServiceID.
            var id = IdGenerator.NextId(IdType.Device);
            return MessageHeaderCreator.CreateDeviceRequest(terminalInformation.SerialNumber, inputParameters.EcrId, id, MessageCategory.Input);
        }
    }
}
