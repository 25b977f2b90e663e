/*
 * Parses each raw JSON message from the terminal into an envelope, decides whether to accept it,
 * and routes it as a request or a response. Invalid envelopes are dropped. Event notifications
 * pass without any ECR check. Any other message must carry a SaleID known to the session map. A
 * logged-out session only admits login responses and display requests. Accepted requests go to a
 * new NexoRequestHandler and responses to a new NexoResponseHandler, each bound to the session
 * found by SaleID. The only state held here is the injected collaborators, and the session map is
 * shared with them.
 */
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Handlers
{
    internal class NexoMessageHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(NexoMessageHandler).ToString());
        private readonly NexoMessageEnvelopeConverter messageConverter;
        private readonly IProtocolSender sender;
        private readonly SessionMap<NexoSession> sessionMap;
        private readonly InternalTerminalInformation internalTerminalInformation;
        private readonly IVimApiListener apiListener;

        public NexoMessageHandler(
            NexoMessageEnvelopeConverter messageConverter, 
            IProtocolSender sender, 
            SessionMap<NexoSession> sessionMap, 
            InternalTerminalInformation internalTerminalInformation,
            IVimApiListener apiListener)
        {
            this.messageConverter = messageConverter;
            this.sender = sender;
            this.sessionMap = sessionMap;
            this.internalTerminalInformation = internalTerminalInformation;
            this.apiListener = apiListener;
        }

        /// <summary>
        /// Conversion happens before any filtering. An accepted envelope that reports neither
        /// IsRequest nor IsResponse leads to no further action.
        /// </summary>
        internal void Handle(string message)
        {
            NexoMessageEnvelope envelope = messageConverter.ConvertJsonToEnvelope(message);

            if (!ShouldHandleMessage(envelope, message)) return;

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
        /// The order of checks matters. Validity comes first so the later steps can read the
        /// headers. The event check comes before the SaleID lookup so events bypass ECR checks. The
        /// logged-out check relies on the SaleID already being known, because IsLoggedOut reads the
        /// session without checking it exists.
        /// </summary>
        private bool ShouldHandleMessage(NexoMessageEnvelope envelope, string message)
        {
            if (!IsEnvelopeValid(envelope))
            {
                logger.Error("TerminalId: {0}, Received invalid message from terminal. Message: {1}",
                    GetTerminalId(), BytesUtil.ConvertToLogString(message));
                return false;
            }

            // Event notifications are accepted whatever their SaleID and whatever the logout state
            // of any session.
            if (IsEventNotification(envelope)) return true;

            string ecrId = GetEcrId(envelope);

            if (!IsRecognisedEcrId(ecrId))
            {
                logger.Error("TerminalId: {0}, Discarding message from terminal with unknown EcrId: '{1}'. Message: {2}", 
                    GetTerminalId(), ecrId, message);
                return false;
            }

            // For example, a display request for a logged-out ECR still passes, while an input
            // request for the same ECR is logged and discarded.
            if (IsLoggedOut(ecrId) && !IsLoginResponse(envelope) && !IsDisplayRequest(envelope))
            {
                logger.Error("TerminalId: {0}, Discarding message from terminal because ECR '{1}' is logged out. Message: {2}", 
                    GetTerminalId(), ecrId, message);
                return false;
            }

            return true;
        }

        private bool IsEnvelopeValid(NexoMessageEnvelope envelope)
        {
            return envelope != null && envelope.IsValid();
        }

        private string GetTerminalId()
        {
            return internalTerminalInformation.GetTerminalId();
        }

        /// <summary>
        /// Only requests can be events. The guard keeps SaleToPOIRequest from being read on a
        /// response.
        /// </summary>
        private bool IsEventNotification(NexoMessageEnvelope envelope)
        {
            if (!envelope.IsRequest()) return false;
            
            return envelope.SaleToPOIRequest.MessageHeader.MessageCategory == MessageCategory.Event;
        }

        /// <summary>
        /// The SaleID is taken from whichever side is present. Anything that is not a request is
        /// treated as a response.
        /// </summary>
        private string GetEcrId(NexoMessageEnvelope envelope)
        {
            if (envelope.IsRequest())
            {
                return envelope.SaleToPOIRequest.MessageHeader.SaleID;
            }
            else
            {
                return envelope.SaleToPOIResponse.MessageHeader.SaleID;
            }
        }

        private bool IsRecognisedEcrId(string ecrId)
        {
            return sessionMap.HasEcrId(ecrId);
        }

        /// <summary>
        /// Reads the session without a null check, so callers must first confirm the ECR id with
        /// IsRecognisedEcrId.
        /// </summary>
        private bool IsLoggedOut(string ecrId)
        {
            NexoSession session = sessionMap.GetSession(ecrId);
            return session.LoggedOut;
        }

        private bool IsLoginResponse(NexoMessageEnvelope envelope)
        {
            return envelope.IsResponse() && envelope.SaleToPOIResponse.LoginResponse != null;
        }

        private bool IsDisplayRequest(NexoMessageEnvelope envelope)
        {
            return envelope.IsRequest() && envelope.SaleToPOIRequest.DisplayRequest != null;
        }

        /// <summary>
        /// A fresh request handler is built per message and shares the session, converter, sender
        /// and API listener.
        /// </summary>
        private void HandleReceivedRequest(NexoSaleToPOIRequest request)
        {
            string ecrId = request.MessageHeader.SaleID;
            NexoSession session = sessionMap.GetSession(ecrId);

            new NexoRequestHandler(session, messageConverter, sender, apiListener).Handle(request);
        }

        /// <summary>
        /// The session is looked up again by SaleID, and a fresh response handler is created for
        /// each response.
        /// </summary>
        private void HandleReceivedResponse(NexoSaleToPOIResponse response)
        {
            string ecrId = response.MessageHeader.SaleID;

            NexoSession session = sessionMap.GetSession(ecrId);

            new NexoResponseHandler(session, internalTerminalInformation, sender).Handle(response);
        }
    }
}
