/*
 * Handles a service-dialogue timeout in two stages. On the first timeout it sends an abort request
 * for the current service and arms a ten-second ProtocolTimeout that reports back to this same
 * object. On any later timeout it ends the session's service dialogue and passes the reason on to
 * the wrapped listener. The abort copies the message header of session.ServiceRequest, so that
 * request must be set before the first timeout arrives.
 */
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using MessageHeader = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.MessageHeader;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers
{
    internal class EpasAbortingServiceTimeoutHandler : ITimeoutListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasAbortingServiceTimeoutHandler).ToString());

        /// <summary>
        /// Length of the second-stage wait. When it elapses, the ProtocolTimeout built in
        /// SendAbortRequest calls OnTimeout on this handler again, because this handler is its
        /// listener.
        /// </summary>
        private const int AbortTimeoutInSeconds = 10;

        private readonly TerminalInformation terminalInformation;
        private readonly string ecrId;
        private readonly EpasSession session;
        private readonly EpasMessageEnvelopeConverter messageConverter;
        private readonly IProtocolSender sender;
        /// <summary>
        /// The outer listener that is told about the final timeout. It may be null, in which case
        /// OnTimeout only logs an error.
        /// </summary>
        private readonly ITimeoutListener timeoutListener;

        /// <summary>
        /// False until the first timeout and never reset afterwards. Each instance therefore sends
        /// at most one abort, and every later call takes the notify path.
        /// </summary>
        private bool hasSentAbort;

        public EpasAbortingServiceTimeoutHandler(TerminalInformation terminalInformation, string ecrId, EpasSession session, EpasMessageEnvelopeConverter messageConverter, IProtocolSender sender, ITimeoutListener timeoutListener)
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
                // The flag is set before sending. If SendAbortRequest throws, the next timeout
                // still goes to the notify path instead of trying a second abort.
                hasSentAbort = true;
                SendAbortRequest();
            }
            else
            {
                logger.Warn("TerminalId: {0}, EcrId: {1}, No response after sending Abort. Notify ECR about service dialogue timeout.", reason.TerminalId, reason.EcrId);
                // The dialogue is ended before the listener is notified, and it is ended even when
                // no listener exists.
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
        }

        private void SendAbortRequest()
        {
            AbortParameters abortParameters = CreateAbortParameters();
            // The abort reuses the header of the request being aborted, which is how the terminal
            // can match the abort to that service. A null ServiceRequest here throws
            // NullReferenceException.
            MessageHeader serviceRequestMsgHeader = session.ServiceRequest.MessageHeader;
            EpasSaleToPOIRequest abortRequest = AbortRequestCreator.CreateEpas(terminalInformation, abortParameters, serviceRequestMsgHeader);
            string json = messageConverter.ConvertRequestToJson(abortRequest);

            // The timeout is tagged as a Service message and carries the same EcrId that was
            // placed in the abort parameters.
            var abortTimeout = new ProtocolTimeout(ProtocolMessageType.Service, AbortTimeoutInSeconds, this, abortParameters.EcrId);
            sender.SendMessage(json, abortTimeout);
        }

        private AbortParameters CreateAbortParameters()
        {
            // Only the EcrId is set. All other abort parameters keep whatever defaults the builder
            // gives them.
            return new AbortParameters.Builder().EcrId(ecrId).Build();
        }
    }
}
