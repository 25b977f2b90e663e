/*
 * Turns the ECR's report on a print request from the terminal into a print response and queues it
 * through the protocol sender. Success sends a success response, and failure sends a failure
 * response with the DeviceOut error condition and a fixed explanation. Neither path checks
 * timeouts or stops timers.
 */
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Internal.Protocol.Epas.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    class EpasProtocolPrintHandler : IPrintReceiver
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasProtocolPrintHandler).ToString());

        private readonly IEpasProtocolSender sender;
        private readonly SaleToPOIRequest deviceRequest;

        internal EpasProtocolPrintHandler(IEpasProtocolSender sender, SaleToPOIRequest deviceRequest)
        {
            this.sender = sender;
            this.deviceRequest = deviceRequest;
        }

        public void PrintSuccess()
        {
            logger.Info("TerminalId:{0} EcrId:{1} ECR successfully completed print.", deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID);
            var response = PrintResponseCreator.CreateSuccessResponse(deviceRequest);
            sender.SendResponse(response);
        }

        public void PrintFailure()
        {
            logger.Info("TerminalId:{0} EcrId:{1} ECR failed to complete print.", deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID);
            var additionalResponse = "Printer is temporary out of service: ECR software failed to complete print";
            // The failure is reported to the terminal as a temporarily unavailable printer, with
            // the fixed text above as the additional response.
            var response = PrintResponseCreator.CreateFailureResponse(deviceRequest, Internal.Protocol.Epas.Json.TransportObjects.Response.ErrorCondition.DeviceOut, additionalResponse);
            sender.SendResponse(response);
        }
    }
}
