/*
 * Entry point for each text message received from the terminal. The JSON is converted to an
 * envelope and passed through ShouldHandleMessage. An accepted request goes to a new
 * EpasRequestHandler and an accepted response to a new EpasResponseHandler. Both handlers are
 * bound to the session that sessionMap holds for the SaleID in the message header. Handlers are
 * created per message, so the only state carried between messages is what sessionMap and the
 * sessions keep.
 */
using NLog;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using BytesUtil = Ixdara.Vim.Internal.Util.BytesUtil;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers
{
    internal class EpasMessageHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasMessageHandler).ToString());

        private readonly EpasMessageEnvelopeConverter messageConverter;
        private readonly IProtocolSender sender;
        private readonly SessionMap<EpasSession> sessionMap;
        private readonly InternalTerminalInformation internalTerminalInformation;
        private readonly IVimApiListener apiListener;

        public EpasMessageHandler(EpasMessageEnvelopeConverter messageConverter, IProtocolSender sender, SessionMap<EpasSession> sessionMap, InternalTerminalInformation internalTerminalInformation, IVimApiListener apiListener)
        {
            this.messageConverter = messageConverter;
            this.sender = sender;
            this.sessionMap = sessionMap;
            this.internalTerminalInformation = internalTerminalInformation;
            this.apiListener = apiListener;
        }

        /// <summary>
        /// Converts, filters, then dispatches. Nothing is returned, and a discarded message leaves
        /// only a log entry.
        /// </summary>
        internal void Handle(string message)
        {
            var envelope = messageConverter.ConvertJsonToEnvelope(message);
            if (!ShouldHandleMessage(envelope, message))
            {
                return;
            }

            // An envelope for which neither IsRequest nor IsResponse holds falls through both
            // branches and is dropped without a log line.
            if (envelope.IsRequest())
            {
                HandleReceivedRequest(envelope.SaleToPOIRequest);
            }
            else if (envelope.IsResponse())
            {
                HandleReceivedResponse(envelope.SaleToPOIResponse);
            }
        }

        /// <summary>
        /// Applies the filters in a fixed order. First the envelope must be non-null and valid.
        /// Event notifications are then accepted at once. Any other message needs a SaleID known to
        /// sessionMap. Finally, a logged-out ECR only gets login responses and display requests.
        /// </summary>
        private bool ShouldHandleMessage(Json.TransportObjects.EpasMessageEnvelope envelope, string message)
        {
            if (!IsEnvelopeValid(envelope))
            {
                // Only this log line runs the raw message through BytesUtil.ConvertToLogString;
                // the two discard logs below print it unchanged.
                logger.Error("TerminalId: {0}, Received invalid message from terminal. Message: {1}",
                    GetTerminalId(),
                    BytesUtil.ConvertToLogString(message));
                return false;
            }

            // Events skip the EcrId and logged-out checks. They still reach HandleReceivedRequest,
            // which looks up a session by their SaleID.
            if (IsEventNotification(envelope))
            {
                return true;
            }

            string ecrId = GetEcrId(envelope);
            // This check must stay ahead of IsLoggedOut, which reads LoggedOut straight from the
            // session that GetSession returns.
            if (!IsRecognisedEcrId(ecrId))
            {
                logger.Error("TerminalId: {0}, Discarding message from terminal with unknown EcrId: '{1}'. Message: {2}",
                    GetTerminalId(),
                    ecrId,
                    message);
                return false;
            }

            // Example: if ECR "A" is logged out, a payment response for "A" is discarded. A login
            // response for "A" is let through, so a new login can complete, and so is a display
            // request.
            if (IsLoggedOut(ecrId) && !IsLoginResponse(envelope) && !IsDisplayRequest(envelope))
            {
                logger.Error("TerminalId: {0}, Discarding message from terminal because ECR '{1}' is logged out. Message: {2}",
                    GetTerminalId(),
                    ecrId,
                    message);
                return false;
            }

            return true;
        }

        private bool IsEnvelopeValid(Json.TransportObjects.EpasMessageEnvelope envelope)
        {
            // The null test guards the IsValid call, because the converter's result is checked
            // here before anything else is read from it.
            return envelope != null && envelope.IsValid();
        }

        private string GetTerminalId()
        {
            return internalTerminalInformation.GetTerminalId();
        }

        /// <summary>
        /// Only requests are looked at: a response always yields false, even when its header
        /// category is Event.
        /// </summary>
        private bool IsEventNotification(Json.TransportObjects.EpasMessageEnvelope envelope)
        {
            if (!envelope.IsRequest())
            {
                return false;
            }

            return envelope.SaleToPOIRequest.MessageHeader.MessageCategory == Json.TransportObjects.MessageCategory.Event;
        }

        /// <summary>
        /// SaleID in the message header is used as the ECR identifier for both directions.
        /// </summary>
        private string GetEcrId(Json.TransportObjects.EpasMessageEnvelope envelope)
        {
            if (envelope.IsRequest())
            {
                return envelope.SaleToPOIRequest.MessageHeader.SaleID;
            }
            return envelope.SaleToPOIResponse.MessageHeader.SaleID;
        }

        private bool IsRecognisedEcrId(string ecrId)
        {
            return sessionMap.HasEcrId(ecrId);
        }

        private bool IsLoggedOut(string ecrId)
        {
            // Callers must first confirm the id with IsRecognisedEcrId, because the returned
            // session is dereferenced without a null check.
            return sessionMap.GetSession(ecrId).LoggedOut;
        }

        private bool IsLoginResponse(Json.TransportObjects.EpasMessageEnvelope envelope)
        {
            // A response counts as a login response whenever its LoginResponse body is present,
            // whatever the Result inside it says.
            return envelope.IsResponse() && envelope.SaleToPOIResponse.LoginResponse != null;
        }

        private bool IsDisplayRequest(Json.TransportObjects.EpasMessageEnvelope envelope)
        {
            return envelope.IsRequest() && envelope.SaleToPOIRequest.DisplayRequest != null;
        }

        private void HandleReceivedRequest(Json.TransportObjects.EpasSaleToPOIRequest request)
        {
            string ecrId = request.MessageHeader.SaleID;
            // A fresh handler is built for every request and bound to the session for this SaleID.
            var requestHandler = new EpasRequestHandler(sessionMap.GetSession(ecrId), messageConverter, sender, apiListener);
            requestHandler.Handle(request);
        }

        private void HandleReceivedResponse(Json.TransportObjects.EpasSaleToPOIResponse response)
        {
            string ecrId = response.MessageHeader.SaleID;
            // Unlike the request path, the response handler receives the terminal information and
            // no API listener.
            var responseHandler = new EpasResponseHandler(sessionMap.GetSession(ecrId), internalTerminalInformation, sender);
            responseHandler.Handle(response);
        }
    }
}
