/*
 * Reports the ECR's outcome of a terminal print request back to the terminal. Each method logs the
 * outcome with the request's POIID and SaleID, builds a print response from the stored request
 * with Result.Success or Result.Failure, and sends it through the sender.
 */
using NLog;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    internal class VimEpasProtocolPrintHandler : IPrintReceiver
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(VimEpasProtocolPrintHandler).ToString());

        private readonly IVimEpasProtocolSender sender;
        private readonly SaleToPOIRequest deviceRequest;

        internal VimEpasProtocolPrintHandler(IVimEpasProtocolSender sender, SaleToPOIRequest deviceRequest)
        {
            this.sender = sender;
            this.deviceRequest = deviceRequest;
        }

        public void PrintSuccess()
        {
            logger.Info("TerminalId:{0} EcrId:{1} ECR successfully completed print.", 
                deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID);
            var printResponse = PrintResponseCreator.Create(deviceRequest, Result.Success);
            sender.SendResponse(printResponse);
        }

        /// <summary>
        /// Unlike the input handler, neither method checks for a timeout or stops a timer; a
        /// response is sent on every call.
        /// </summary>
        public void PrintFailure()
        {
            logger.Info("TerminalId:{0} EcrId:{1} ECR failed to complete print.", 
                deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID);
            var printResponse = PrintResponseCreator.Create(deviceRequest, Result.Failure);
            sender.SendResponse(printResponse);
        }
    }
}
