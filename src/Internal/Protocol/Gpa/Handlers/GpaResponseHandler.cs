/*
 * Routes each GPA SaleToPOI response to the handler for its kind, after checking that it answers
 * the request the session has in progress. Handle sorts responses by message class. Service and
 * device responses each follow the same path: read the session's pending request, compare category
 * and ID, then either stop the matching sender timer and pass the request/response pair to a
 * per-category static handler, or log why the response was discarded. Service and device dialogues
 * are tracked separately in the session, so one of each can be pending at once. The response never
 * replaces the stored request here; any state change is left to the delegated handlers or the
 * End*Dialogue calls.
 */
using NLog;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Epas;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Handlers.Response;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Handlers.Response;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Handlers.Response;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Handlers
{
    internal class GpaResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(GpaResponseHandler).ToString());

        /// <summary>
        /// Holds the pending service and device requests, and is passed to every per-category
        /// handler so they can end the dialogue and reach listeners.
        /// </summary>
        private readonly GpaSession session;
        /// <summary>
        /// Used for the terminal ID in log lines and for the connection management type that
        /// decides whether a successful logout closes the transport.
        /// </summary>
        private readonly InternalTerminalInformation internalTerminalInformation;
        /// <summary>
        /// Owns the per-type timers stopped on each accepted response and the transport connection
        /// closed after logout.
        /// </summary>
        private readonly IProtocolSender sender;

        public GpaResponseHandler(GpaSession session, InternalTerminalInformation internalTerminalInformation, IProtocolSender sender)
        {
            this.session = session;
            this.internalTerminalInformation = internalTerminalInformation;
            this.sender = sender;
        }

        /// <summary>
        /// Entry point for one decoded response; the caller must supply a non-null response with a
        /// MessageHeader, as the header is read at once.
        /// </summary>
        public void Handle(GpaSaleToPOIResponse response)
        {
            // The switch has no default branch, so a MessageClass other than the three listed is
            // dropped without any log entry.
            switch (response.MessageHeader.MessageClass)
            {
                case MessageClass.Service:
                    HandleReceivedServiceResponse(response);
                    break;
                case MessageClass.Device:
                    HandleReceivedDeviceResponse(response);
                    break;
                // Event-class responses are only logged as errors; no timer is stopped and no
                // session dialogue is ended.
                case MessageClass.Event:
                    logger.Error("TerminalId: {0}, Unhandled case in switch: MessageClass.Event", GetTerminalId());
                    break;
            }
        }

        /// <summary>
        /// A response is handled only if a service request is pending and it matches that request;
        /// otherwise it is logged and dropped, and the pending request and its timer stay as they
        /// were.
        /// </summary>
        private void HandleReceivedServiceResponse(GpaSaleToPOIResponse serviceResponse)
        {
            GpaSaleToPOIRequest serviceRequest = GetServiceRequestInProgress();
            // The null check must come first, because the matching helpers read
            // serviceRequest.MessageHeader.
            if (serviceRequest != null && IsServiceResponseMatchingRequest(serviceRequest, serviceResponse))
            {
                HandleServiceResponse(serviceRequest, serviceResponse);
            }
            else
            {
                LogErrorReceivedServiceResponse(serviceRequest, serviceResponse);
            }
        }

        private GpaSaleToPOIRequest GetServiceRequestInProgress()
        {
            return session.ServiceRequest;
        }

        /// <summary>
        /// Both category and ServiceID must match. Category is compared first, so a category
        /// mismatch makes the ServiceID check unnecessary.
        /// </summary>
        private bool IsServiceResponseMatchingRequest(GpaSaleToPOIRequest serviceRequest, GpaSaleToPOIResponse serviceResponse)
        {
            return HasMatchingMessageCategory(serviceRequest, serviceResponse) && HasMatchingServiceId(serviceRequest, serviceResponse);
        }

        private bool HasMatchingMessageCategory(GpaSaleToPOIRequest serviceRequest, GpaSaleToPOIResponse serviceResponse)
        {
            return serviceRequest.MessageHeader.MessageCategory == serviceResponse.MessageHeader.MessageCategory;
        }

        private bool HasMatchingServiceId(GpaSaleToPOIRequest serviceRequest, GpaSaleToPOIResponse serviceResponse)
        {
            // The comparison uses the current culture and ignores case, so "a1" matches "A1". Two
            // null IDs count as equal; a null ID never matches a non-null one.
            return string.Equals(serviceRequest.MessageHeader.ServiceID, serviceResponse.MessageHeader.ServiceID, System.StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// The response's category chooses the branch. Because the category was already matched,
        /// the request's typed body read in each branch is the same kind as the response body. Each
        /// branch stops the Service timer before delegating.
        /// </summary>
        private void HandleServiceResponse(GpaSaleToPOIRequest serviceRequest, GpaSaleToPOIResponse serviceResponse)
        {
            switch (serviceResponse.MessageHeader.MessageCategory)
            {
                case MessageCategory.Login:
                    HandleLoginResponse(serviceRequest.MessageHeader, serviceRequest.LoginRequest, serviceResponse.MessageHeader, serviceResponse.LoginResponse);
                    break;
                case MessageCategory.Logout:
                    HandleLogoutResponse(serviceRequest.MessageHeader, serviceRequest.LogoutRequest, serviceResponse.MessageHeader, serviceResponse.LogoutResponse);
                    break;
                case MessageCategory.Payment:
                    HandlePaymentResponse(serviceRequest.MessageHeader, serviceRequest.PaymentRequest, serviceResponse.MessageHeader, serviceResponse.PaymentResponse);
                    break;
                case MessageCategory.Reversal:
                    HandleReversalResponse(serviceRequest.MessageHeader, serviceRequest.ReversalRequest, serviceResponse.MessageHeader, serviceResponse.ReversalResponse);
                    break;
                case MessageCategory.TransactionStatus:
                    HandleTransactionStatusResponse(serviceRequest.MessageHeader, serviceRequest.TransactionStatusRequest, serviceResponse.MessageHeader, serviceResponse.TransactionStatusResponse);
                    break;
                case MessageCategory.Admin:
                    HandleAdminResponse(serviceRequest.MessageHeader, serviceRequest.AdminRequest, serviceResponse.MessageHeader, serviceResponse.AdminResponse);
                    break;
                case MessageCategory.Reconciliation:
                    HandleReconciliationResponse(serviceRequest.MessageHeader, serviceRequest.ReconciliationRequest, serviceResponse.MessageHeader, serviceResponse.ReconciliationResponse);
                    break;
                case MessageCategory.CardAcquisition:
                    HandleCardAcquisitionResponse(serviceRequest.MessageHeader, serviceRequest.CardAcquisitionRequest, serviceResponse.MessageHeader, serviceResponse.CardAcquisitionResponse);
                    break;
                case MessageCategory.EnableService:
                    HandleEnableServiceResponse(serviceRequest.MessageHeader, serviceRequest.EnableServiceRequest, serviceResponse.MessageHeader, serviceResponse.EnableServiceResponse);
                    break;
                case MessageCategory.BalanceInquiry:
                    HandleBalanceInquiryResponse(serviceRequest.MessageHeader, serviceRequest.BalanceInquiryRequest, serviceResponse.MessageHeader, serviceResponse.BalanceInquiryResponse);
                    break;
                // A category that matched the request but has no branch here still ends the
                // service dialogue, so the session is not left waiting on it. The Service timer is
                // not stopped in this branch.
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled service response category: '{2}'", GetTerminalId(), serviceResponse.MessageHeader.SaleID, serviceResponse.MessageHeader.MessageCategory);
                    session.EndServiceDialogue();
                    break;
            }
        }

        /// <summary>
        /// Repeats the checks in the same order as IsServiceResponseMatchingRequest, so exactly one
        /// reason is logged. Each of the first two checks returns early, and the last one needs no
        /// return.
        /// </summary>
        private void LogErrorReceivedServiceResponse(GpaSaleToPOIRequest serviceRequest, GpaSaleToPOIResponse serviceResponse)
        {
            if (serviceRequest == null)
            {
                logger.Error("TerminalId: {0}, Received unexpected service response. No service dialogue in progress. Discarding message.", GetTerminalId());
                return;
            }
            
            if (!HasMatchingMessageCategory(serviceRequest, serviceResponse))
            {
                logger.Error("TerminalId: {0}, Received unexpected service response. MessageCategory mismatch. Received response MessageCategory: {1} doesn't match request MessageCategory: {2}. Discarding message.", GetTerminalId(),
                    serviceResponse.MessageHeader.MessageCategory, serviceRequest.MessageHeader.MessageCategory);
                return;
            }

            // When this method is reached with a pending request and a matching category, the
            // match can only have failed on the ServiceID, so this branch always logs.
            if (!HasMatchingServiceId(serviceRequest, serviceResponse))
            {
                logger.Error("TerminalId: {0}, Received unexpected service response. ServiceID mismatch. Received response ServiceID: {1} doesn't match request ServiceID: {2}. Discarding message.", GetTerminalId(),
                    serviceResponse.MessageHeader.ServiceID, serviceRequest.MessageHeader.ServiceID);
            }
        }

        /// <summary>
        /// Each category helper below stops the Service timer before its handler runs. The handler
        /// is therefore not raced by that timer while it processes the response.
        /// </summary>
        private void HandleLoginResponse(MessageHeader requestHeader, NexoLoginRequest loginRequest, MessageHeader responseHeader, NexoLoginResponse loginResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            NexoLoginResponseHandler.Handle(session, internalTerminalInformation, requestHeader, loginRequest, responseHeader, loginResponse);
        }

        private void HandleLogoutResponse(
            MessageHeader requestHeader,
            LogoutRequest logoutRequest,
            MessageHeader responseHeader,
            LogoutResponse logoutResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            LogoutResponseHandler.Handle(session, requestHeader, logoutRequest, responseHeader, logoutResponse);
            // Runs after LogoutResponseHandler.Handle, so the logout has been processed before the
            // transport may be closed.
            DisconnectIfAppropriate(responseHeader, logoutResponse);
        }

        /// <summary>
        /// Closes the transport only when both are true: connections are managed per session, and
        /// the logout result is Success. In any other connection mode, or after a failed logout,
        /// the connection stays open.
        /// </summary>
        private void DisconnectIfAppropriate(MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            if (internalTerminalInformation.GetConnectionManagementType() == Api.TerminalInformation.TerminalConnection.ConnectionManagementType.ConnectionPerSession && IsSuccessfulLogout(logoutResponse))
            {
                // The terminal ID logged here comes from the response header's POIID, not from
                // GetTerminalId as in the other log lines.
                logger.Info("TerminalId: {0}, EcrId: {1}, Closing transport connection after successful logout", responseHeader.POIID, responseHeader.SaleID);
                sender.CloseTransportConnection();
            }
        }

        private bool IsSuccessfulLogout(LogoutResponse logoutResponse)
        {
            // Any result other than Success, including Failure, counts as unsuccessful.
            // logoutResponse.Response must not be null.
            return logoutResponse.Response.Result == Result.Success;
        }

        private void HandlePaymentResponse(MessageHeader requestHeader, GpaPaymentRequest paymentRequest, MessageHeader responseHeader, GpaPaymentResponse paymentResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            GpaPaymentResponseHandler.Handle(session, requestHeader, paymentRequest, responseHeader, paymentResponse);
        }

        private void HandleReversalResponse(MessageHeader requestHeader, NexoReversalRequest reversalRequest, MessageHeader responseHeader, NexoReversalResponse reversalResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            NexoReversalResponseHandler.Handle(session, requestHeader, reversalRequest, responseHeader, reversalResponse);
        }

        private void HandleTransactionStatusResponse(MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, NexoTransactionStatusResponse transactionStatusResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            NexoTransactionStatusResponseHandler.Handle(session, requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
        }

        private void HandleAdminResponse(MessageHeader requestHeader, AdminRequest adminRequest, MessageHeader responseHeader, AdminResponse adminResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            AdminResponseHandler.Handle(session, requestHeader, adminRequest, responseHeader, adminResponse);
        }

        private void HandleReconciliationResponse(MessageHeader requestHeader, ReconciliationRequest reconciliationRequest, MessageHeader responseHeader, ReconciliationResponse reconciliationResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            ReconciliationResponseHandler.Handle(session, requestHeader, reconciliationRequest, responseHeader, reconciliationResponse);
        }

        private void HandleCardAcquisitionResponse(MessageHeader requestHeader, CardAcquisitionRequest cardAcquisitionRequest, MessageHeader responseHeader, CardAcquisitionResponse cardAcquisitionResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            CardAcquisitionResponseHandler.Handle(session, requestHeader, cardAcquisitionRequest, responseHeader, cardAcquisitionResponse);
        }

        private void HandleEnableServiceResponse(MessageHeader requestHeader, EnableServiceRequest enableServiceRequest, MessageHeader responseHeader, EnableServiceResponse enableServiceResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            EnableServiceResponseHandler.Handle(session, requestHeader, enableServiceRequest, responseHeader, enableServiceResponse);
        }

        private void HandleBalanceInquiryResponse(MessageHeader requestHeader, BalanceInquiryRequest balanceInquiryRequest, MessageHeader responseHeader, BalanceInquiryResponse balanceInquiryResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            BalanceInquiryResponseHandler.Handle(session, requestHeader, balanceInquiryRequest, responseHeader,
                balanceInquiryResponse);
        }

        /// <summary>
        /// Mirrors the service path, but uses the session's device request, the DeviceID in place
        /// of the ServiceID, the Device timer, and EndDeviceDialogue.
        /// </summary>
        private void HandleReceivedDeviceResponse(GpaSaleToPOIResponse deviceResponse)
        {
            GpaSaleToPOIRequest deviceRequest = GetDeviceRequestInProgress();
            if (deviceRequest != null && IsDeviceResponseMatchingRequest(deviceRequest, deviceResponse))
            {
                HandleDeviceResponse(deviceRequest, deviceResponse);
            }
            else
            {
                LogErrorReceivedDeviceResponse(deviceRequest, deviceResponse);
            }
        }

        private GpaSaleToPOIRequest GetDeviceRequestInProgress()
        {
            return session.DeviceRequest;
        }

        /// <summary>
        /// Shares HasMatchingMessageCategory with the service path; only the ID comparison differs.
        /// </summary>
        private bool IsDeviceResponseMatchingRequest(GpaSaleToPOIRequest deviceRequest, GpaSaleToPOIResponse deviceResponse)
        {
            return HasMatchingMessageCategory(deviceRequest, deviceResponse) && HasMatchingDeviceId(deviceRequest, deviceResponse);
        }

        private bool HasMatchingDeviceId(GpaSaleToPOIRequest deviceRequest, GpaSaleToPOIResponse deviceResponse)
        {
            // Uses the same culture-aware, case-insensitive rule as the ServiceID check, so two
            // null DeviceIDs match.
            return string.Equals(deviceRequest.MessageHeader.DeviceID, deviceResponse.MessageHeader.DeviceID, System.StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Only Input and Print device responses have handlers. Each one stops the Device timer
        /// before delegating.
        /// </summary>
        private void HandleDeviceResponse(GpaSaleToPOIRequest deviceRequest, GpaSaleToPOIResponse deviceResponse)
        {
            switch (deviceResponse.MessageHeader.MessageCategory)
            {
                case MessageCategory.Input:
                    HandleInputResponse(deviceRequest.MessageHeader, deviceRequest.InputRequest, deviceResponse.MessageHeader, deviceResponse.InputResponse);
                    break;
                case MessageCategory.Print:
                    HandlePrintResponse(deviceRequest.MessageHeader, deviceRequest.PrintRequest, deviceResponse.MessageHeader, deviceResponse.PrintResponse);
                    break;
                // As on the service side, an unknown category ends the device dialogue without
                // stopping the Device timer.
                default:
                    logger.Error("TerminalId: {0}, Unhandled device response category: '{1}'", GetTerminalId(), deviceResponse.MessageHeader.MessageCategory);
                    session.EndDeviceDialogue();
                    break;

            }
        }

        /// <summary>
        /// Logs one reason per discarded device response, checked in the same order as
        /// IsDeviceResponseMatchingRequest.
        /// </summary>
        private void LogErrorReceivedDeviceResponse(GpaSaleToPOIRequest deviceRequest, GpaSaleToPOIResponse deviceResponse)
        {
            if (deviceRequest == null)
            {
                logger.Error("TerminalId: {0}, Received unexpected device response. No device dialogue in progress. Discarding message.", GetTerminalId());
                return;
            }

            if (!HasMatchingMessageCategory(deviceRequest, deviceResponse))
            {
                logger.Error("TerminalId: {0}, Received unexpected device response. MessageCategory mismatch. Received response MessageCategory: {1} doesn't match request MessageCategory: {2}. Discarding message.", GetTerminalId(),
                    deviceResponse.MessageHeader.MessageCategory, deviceRequest.MessageHeader.MessageCategory);
                return;
            }

            // With a pending request and a matching category, this last check must fail, so a
            // DeviceID mismatch is always the reason logged here.
            if (!HasMatchingDeviceId(deviceRequest, deviceResponse))
            {
                logger.Error("TerminalId: {0}, Received unexpected device response. DeviceID mismatch. Received response DeviceID: {1} doesn't match request DeviceID: {2}. Discarding message.", GetTerminalId(),
                    deviceResponse.MessageHeader.DeviceID, deviceRequest.MessageHeader.DeviceID);
            }
        }

        /// <summary>
        /// Stops the Device timer rather than the Service timer, because input belongs to the
        /// device dialogue.
        /// </summary>
        private void HandleInputResponse(MessageHeader requestHeader, InputRequest inputRequest, MessageHeader responseHeader, InputResponse inputResponse)
        {
            sender.StopTimer(ProtocolMessageType.Device);
            InputResponseHandler.Handle(session, requestHeader, inputRequest, responseHeader, inputResponse);
        }

        private void HandlePrintResponse(MessageHeader requestHeader, PrintRequest printRequest, MessageHeader responseHeader, PrintResponse printResponse)
        {
            sender.StopTimer(ProtocolMessageType.Device);
            PrintResponseHandler.Handle(session, requestHeader, printRequest, responseHeader, printResponse);
        }

        /// <summary>
        /// Used by log lines that have no response header to draw the POIID from.
        /// </summary>
        private string GetTerminalId()
        {
            return internalTerminalInformation.GetTerminalId();
        }
    }
}
