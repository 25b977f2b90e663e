/*
 * Handles a service-dialogue timeout in two stages. On the first call it sends an Abort request
 * and arms a 10-second timeout whose listener is this same handler. On a later call it ends the
 * service dialogue and passes the timeout on to the wrapped listener. hasSentAbort is never reset,
 * so one instance covers a single abort cycle.
 */
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Handlers
{
    internal class GpaAbortingServiceTimeoutHandler : ITimeoutListener
    {
        private const int AbortTimeoutInSeconds = 10;

        private static readonly Logger logger = LogManager.GetLogger(typeof(GpaAbortingServiceTimeoutHandler).ToString());
        
        private readonly TerminalInformation terminalInformation;
        private readonly string ecrId;
        private readonly GpaSession session;
        private readonly GpaMessageEnvelopeConverter messageConverter;
        private readonly IProtocolSender sender;
        private readonly ITimeoutListener timeoutListener;

        /// <summary>
        /// Once true, every later OnTimeout takes the give-up path.
        /// </summary>
        private bool hasSentAbort = false;
        
        public GpaAbortingServiceTimeoutHandler(TerminalInformation terminalInformation, string ecrId,
            GpaSession session, GpaMessageEnvelopeConverter messageConverter, IProtocolSender sender, ITimeoutListener timeoutListener)
        {
            this.terminalInformation = terminalInformation;
            this.ecrId = ecrId;
            this.session = session;
            this.messageConverter = messageConverter;
            this.sender = sender;
            this.timeoutListener = timeoutListener;
        }

        public void OnTimeout(TimeoutReason reason)
        {
            if (!hasSentAbort)
            {
                logger.Warn("TerminalId: {0}, EcrId: {1}, Service dialogue has timed out. Sending abort request.", reason.TerminalId, reason.EcrId);
                // Set before sending, so the callback from the abort's own timeout reaches the
                // second stage.
                hasSentAbort = true;
                SendAbortRequest();
                return;
            }

            logger.Warn("TerminalId: {0}, EcrId: {1}, No response after sending Abort. Notify ECR about service dialogue timeout.", reason.TerminalId, reason.EcrId);

            // Clears the service request and the shared listener before notifying, so the session
            // no longer reports a service dialogue when the listener runs.
            session.EndServiceDialogue();

            if (timeoutListener != null)
            {
                timeoutListener.OnTimeout(reason);
            }
            else
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about service dialogue timeout. No TimeoutListener available.", reason.TerminalId, reason.EcrId);
            }
        }

        private void SendAbortRequest()
        {
            AbortParameters parameters = CreateAbortParameters();
            // The abort reuses the running service request's header; if ServiceRequest is already
            // null, this dereference throws.
            MessageHeader serviceMessageHeader = session.ServiceRequest.MessageHeader;

            var request = AbortRequestCreator.CreateGpa(terminalInformation, parameters, serviceMessageHeader);
            string requestText = messageConverter.ConvertRequestToJson(request);

            // Passing this as listener means an unanswered abort calls OnTimeout again, now with
            // hasSentAbort set.
            var timeout = new ProtocolTimeout(ProtocolMessageType.Service, AbortTimeoutInSeconds, this, parameters.EcrId);

            sender.SendMessage(requestText, timeout);
        }

        private AbortParameters CreateAbortParameters()
        {
            return new AbortParameters.Builder()
                .EcrId(ecrId)
                .Build();
        }

    }

}
