/*
 * Handles expiry of a pending input request. It keeps the sender, the original request header and
 * request, and another ITimeoutListener to forward to. On timeout it notifies that listener on a
 * new thread and then sends the terminal a cancelled input response for the stored request.
 */
namespace Ixdara.Vim.Internal.Protocol.Handlers.Request
{
    using System.Threading;
    using Api.Common;
    using Api.Listeners;
    using Epas.Json.TransportObjects;
    using NLog;

    internal class InputRequestTimeoutHandler : ITimeoutListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(InputRequestTimeoutHandler).ToString());

        private readonly IProtocolSender sender;
        private readonly MessageHeader requestHeader;
        private readonly InputRequest inputRequest;
        private readonly ITimeoutListener timeoutListener;

        public InputRequestTimeoutHandler(
            IProtocolSender sender,
            MessageHeader requestHeader,
            InputRequest inputRequest,
            ITimeoutListener timeoutListener)
        {
            this.sender = sender;
            this.requestHeader = requestHeader;
            this.inputRequest = inputRequest;
            this.timeoutListener = timeoutListener;
        }

        /// <summary>
        /// The wrapped listener's thread starts before the response is sent, so the two can run at
        /// the same time and the response does not wait for the listener. The reason's IDs are used
        /// only for logging; the response reuses the stored requestHeader.
        /// </summary>
        public void OnTimeout(TimeoutReason reason)
        {
            logger.Info(
                "TerminalId: {0}, EcrId: {1}, Input request timed out. Sending cancelled response to terminal.",
                reason.TerminalId,
                reason.EcrId);
            NotifyTimeout(timeoutListener, reason);
            sender.SendCancelledInputResponse(
                requestHeader,
                inputRequest,
                "System cancellation because of timeout");
        }

        private static void NotifyTimeout(ITimeoutListener listener, TimeoutReason reason)
        {
            new Thread(
                () => listener.OnTimeout(reason))
                .Start();
        }
    }
}
