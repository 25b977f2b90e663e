/*
 * Entry point for raw text from the terminal: it parses the text into an envelope, filters it,
 * then passes requests to a new GpaRequestHandler and responses to a new GpaResponseHandler. The
 * filters run in order: invalid envelopes are dropped; event notifications pass whatever their
 * SaleID; unknown SaleIDs are dropped; and a logged-out session accepts only login responses and
 * display requests. The header's SaleID serves as the ECR id used to find the session. Handlers
 * are built per message, so state that must outlast one message lives in the session.
 */
using NLog;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Handlers
{
    internal class GpaMessageHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(GpaMessageHandler).ToString());

        private readonly GpaMessageEnvelopeConverter messageConverter;
        private readonly IProtocolSender sender;
        private readonly SessionMap<GpaSession> sessionMap;
        private readonly InternalTerminalInformation internalTerminalInformation;
        private readonly IVimApiListener apiListener;

        public GpaMessageHandler(GpaMessageEnvelopeConverter messageConverter, IProtocolSender sender,
            SessionMap<GpaSession> sessionMap, InternalTerminalInformation internalTerminalInformation, IVimApiListener apiListener)
        {
            this.messageConverter = messageConverter;
            this.sender = sender;
            this.sessionMap = sessionMap;
            this.internalTerminalInformation = internalTerminalInformation;
            this.apiListener = apiListener;
        }

        internal void Handle(string message)
        {
            // Null here means null text or a parse failure swallowed by the converter;
            // IsEnvelopeValid below rejects it.
            GpaMessageEnvelope envelope = messageConverter.ConvertJsonToEnvelope(message);

            if (!ShouldHandleMessage(envelope, message))
            {
                return;
            }

            // An envelope carrying both parts is treated as a request; it cannot carry neither,
            // because IsValid requires one.
            if (envelope.IsRequest())
            {
                HandleReceivedRequest(envelope.SaleToPOIRequest);
            }
            else if(envelope.IsResponse())
            {
                HandleReceivedResponse(envelope.SaleToPOIResponse);
            }
        }

        private bool ShouldHandleMessage(GpaMessageEnvelope envelope, string message)
        {
            if (!IsEnvelopeValid(envelope))
            {
                logger.Error("TerminalId: {0}, Received invalid message from terminal. Message: {1}",
                    GetTerminalId(),
                    BytesUtil.ConvertToLogString(message));
                return false;
            }
            
            // Allow events to pass through regardless of EcrId
            if (IsEventNotification(envelope))
            {
                return true;
            }

            string envelopeEcrId = GetEcrId(envelope);

            // Checked before IsLoggedOut, so GetSession is only called for an id the map reports
            // having.
            if (!IsRecognisedEcrId(envelopeEcrId))
            {
                logger.Error("TerminalId: {0}, Discarding message from terminal with unknown EcrId: '{1}'. Message: {2}",
                        GetTerminalId(), envelopeEcrId, BytesUtil.ConvertToLogString(message));
                return false;
            }

            // A LoginResponse must pass while logged out, otherwise the session could never record
            // a completed login; display requests are the only other exception.
            if (IsLoggedOut(envelopeEcrId) && !IsLoginResponse(envelope) && !IsDisplayRequest(envelope))
            {
                logger.Error("TerminalId: {0}, Discarding message from terminal because ECR '{1}' is logged out. Message: {2}",
                    GetTerminalId(), envelopeEcrId, BytesUtil.ConvertToLogString(message));

                return false;
            }

            return true;
        }

        private bool IsEnvelopeValid(GpaMessageEnvelope envelope)
        {
            return envelope != null && envelope.IsValid();
        }

        private string GetTerminalId()
        {
            return internalTerminalInformation.GetTerminalId();
        }

        private bool IsEventNotification(GpaMessageEnvelope envelope)
        {
            if (!envelope.IsRequest())
            {
                return false;
            }
            // Decided by the header category alone; IsValid has already required the
            // EventNotification body for this category.
            return envelope.SaleToPOIRequest.MessageHeader.MessageCategory == MessageCategory.Event;
        }

        private string GetEcrId(GpaMessageEnvelope envelope)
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
            return sessionMap.GetSession(ecrId).LoggedOut;
        }

        private bool IsLoginResponse(GpaMessageEnvelope envelope)
        {
            return envelope.IsResponse() && envelope.SaleToPOIResponse.LoginResponse != null;
        }

        private bool IsDisplayRequest(GpaMessageEnvelope envelope)
        {
            return envelope.IsRequest() && envelope.SaleToPOIRequest.DisplayRequest != null;
        }

        private void HandleReceivedRequest(GpaSaleToPOIRequest request)
        {
            string ecrId = request.MessageHeader.SaleID;
            GpaSession session = sessionMap.GetSession(ecrId);

            GpaRequestHandler requestHandler = new GpaRequestHandler(session, messageConverter, sender, apiListener);
            requestHandler.Handle(request);
        }

        private void HandleReceivedResponse(GpaSaleToPOIResponse response)
        {
            string ecrId = response.MessageHeader.SaleID;
            GpaSession session = sessionMap.GetSession(ecrId);

            // The response handler gets terminal information and the sender, but not the converter
            // or the API listener.
            GpaResponseHandler responseHandler = new GpaResponseHandler(session, internalTerminalInformation, sender);
            responseHandler.Handle(response);
        }
    }
}
