/*
 * Relays the ECR's print outcome for one print request back through the sender. The header and
 * request given at construction are passed unchanged to the success or failure response. Neither
 * method keeps state, so calling either one again sends another response.
 */
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol
{
    using NLog;

    internal class EcrPrintHandler : IPrintReceiver
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EcrPrintHandler).ToString());
        private readonly IProtocolSender sender;
        private readonly MessageHeader requestHeader;
        private readonly PrintRequest printRequest;

        internal EcrPrintHandler(IProtocolSender sender, MessageHeader requestHeader, PrintRequest printRequest)
        {
            this.sender = sender;
            this.requestHeader = requestHeader;
            this.printRequest = printRequest;
        }

        public void PrintSuccess()
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, ECR successfully completed print.", requestHeader.POIID, requestHeader.SaleID);
            sender.SendPrintSuccessResponse(requestHeader, printRequest);
        }

        public void PrintFailure()
        {
            // A failure is logged at Info level, the same as a success; the outcome is carried
            // only by the response that is sent.
            logger.Info("TerminalId: {0}, EcrId: {1}, ECR failed to complete print.", requestHeader.POIID, requestHeader.SaleID);
            sender.SendPrintFailureResponse(requestHeader, printRequest);
        }
    }
}
