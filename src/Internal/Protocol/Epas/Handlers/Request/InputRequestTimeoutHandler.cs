/*
 * Reacts to an input request timing out. It logs the event, tells the wrapped timeout listener on
 * a separate thread, and sends the terminal a failure input response with a Cancel condition built
 * from the original request. The sender, request and listener are fixed at construction, so each
 * instance serves a single input request.
 */
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using System.Threading;
using NLog;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Request
{
    internal class InputRequestTimeoutHandler : ITimeoutListener
    {
        static readonly Logger logger = LogManager.GetLogger(typeof(InputRequestTimeoutHandler).ToString());
        private readonly IEpasProtocolSender sender;
        private readonly SaleToPOIRequest request;
        private readonly ITimeoutListener timeoutListener;

        public InputRequestTimeoutHandler(IEpasProtocolSender sender, SaleToPOIRequest request, ITimeoutListener timeoutListener)
        {
            this.sender = sender;
            this.request = request;
            this.timeoutListener = timeoutListener;
        }

        public void OnTimeout(TimeoutReason reason)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Input request timed out. Sending cancelled response to terminal..", reason.TerminalId, reason.EcrId);
            // The listener notification starts first but runs on its own thread, so the
            // cancellation response is not held up by it and the two can finish in either order.
            NotifyTimeoutToListener(reason);
            SendCancelledInputResponse();
        }

        private void NotifyTimeoutToListener(TimeoutReason reason)
        {
            Thread thread = new Thread(() =>
            {
                timeoutListener.OnTimeout(reason);
            });
            thread.Start();
        }

        private void SendCancelledInputResponse()
        {
            string reason = "System cancellation because of timeout";
            // Built from the stored request, so the failure response answers exactly the request
            // that timed out.
            SaleToPOIResponse response = InputResponseCreator.CreateFailureResponse(request, ErrorCondition.Cancel, reason);
            sender.SendResponse(response);
        }
    }
}
