/*
 * Routes each response from the terminal to the handler for its kind, but only after checking that
 * it answers the request the session currently has open. Handle splits responses by message class.
 * A service response is matched against session.ServiceRequest and a device response against
 * session.DeviceRequest. A match needs an equal message category and an equal ServiceID or
 * DeviceID, ignoring case. On a match, the sender's timer for that message type is stopped and the
 * stored request header and body are passed, with the response, to a per-category static handler
 * that receives the shared session. A response with no open request, or one that does not match,
 * is only logged and discarded.
 */
namespace Ixdara.Vim.Internal.Protocol.Nexo.Handlers
{
    using ProtocolNexoJson = Ixdara.Vim.Internal.Protocol.Nexo.Json;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Ixdara.Vim.Api.TerminalInformation.TerminalConnection;
    using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
    using Ixdara.Vim.Internal.Protocol.Nexo.Handlers.Response;
    using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

    /// <summary>
    /// Holds no state of its own beyond the three references given at construction; all dialogue
    /// state lives in the session, so the outcome of Handle depends on which requests the session
    /// holds at call time.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1405:DebugAssertMustProvideMessageText", Justification = "Goal: enable locating the problem region if the switch statements end up in default.")]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "The handler class is closely related to the Request state, belongs in the same folder together with the others and thus gets an exception to the rule.")]
    internal class NexoResponseHandler
    {
        /// <summary>
        /// Shared by all instances and named after the full type name; every error message below
        /// puts the terminal id first so entries from several terminals can be told apart.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(NexoResponseHandler).ToString());

        /// <summary>
        /// Owns the open service and device requests and ends their dialogues; this handler reads
        /// the requests and hands the session to every delegated handler.
        /// </summary>
        private readonly NexoSession session = null;
        private readonly InternalTerminalInformation internalTerminalInformation = null;
        private readonly IProtocolSender sender = null;

        /// <summary>
        /// The references are stored as given and never checked here, so a null argument only
        /// surfaces when a response first uses it.
        /// </summary>
        public NexoResponseHandler(NexoSession session, InternalTerminalInformation internalTerminalInformation, IProtocolSender sender)
        {
            this.session = session;
            this.internalTerminalInformation = internalTerminalInformation;
            this.sender = sender;
        }

        /// <summary>
        /// Expects response.MessageHeader to be set. Event-class responses are logged as errors and
        /// dropped. A class value outside the three cases reaches the default branch, which neither
        /// logs nor touches the session.
        /// </summary>
        public void Handle(ProtocolNexoJson.TransportObjects.NexoSaleToPOIResponse response)
        {
            switch (response.MessageHeader.MessageClass)
            {
                case MessageClass.Service:
                    this.HandleReceivedServiceResponse(response);
                    break;
                case MessageClass.Device:
                    this.HandleReceivedDeviceResponse(response);
                    break;
                case MessageClass.Event:
                    logger.Error("TerminalId: {0}, Unhandled case in switch: MessageClass.Event", this.GetTerminalId());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Service path: the response is acted on only if a service request is open and matches it;
        /// otherwise the reason is logged.
        /// </summary>
        private void HandleReceivedServiceResponse(ProtocolNexoJson.TransportObjects.NexoSaleToPOIResponse serviceResponse)
        {
            // Read fresh on every call, so the check always uses whatever request the session
            // holds at that moment.
            var serviceRequest = this.GetServiceRequestInProgress();
            // The null test must come first because the matching checks dereference
            // serviceRequest.MessageHeader; short-circuit evaluation skips them when no request is
            // open.
            if (serviceRequest != null && this.IsServiceResponseMatchingRequest(serviceRequest, serviceResponse))
            {
                this.HandleServiceResponse(serviceRequest, serviceResponse);
            }
            else
            {
                // This path changes neither the session nor the timer, so an open dialogue stays
                // open and still waits for a matching response.
                this.LogErrorReceivedServiceResponse(serviceRequest, serviceResponse);
            }
        }

        private ProtocolNexoJson.TransportObjects.NexoSaleToPOIRequest GetServiceRequestInProgress()
        {
            return this.session.ServiceRequest;
        }

        private bool IsServiceResponseMatchingRequest(ProtocolNexoJson.TransportObjects.NexoSaleToPOIRequest serviceRequest, ProtocolNexoJson.TransportObjects.NexoSaleToPOIResponse serviceResponse)
        {
            // Both conditions must hold; category is checked first, and the error logger repeats
            // that same order when reporting why a match failed.
            return this.HasMatchingMessageCategory(serviceRequest, serviceResponse) && this.HasMatchingServiceId(serviceRequest, serviceResponse);
        }

        private bool HasMatchingMessageCategory(ProtocolNexoJson.TransportObjects.NexoSaleToPOIRequest serviceRequest, ProtocolNexoJson.TransportObjects.NexoSaleToPOIResponse serviceResponse)
        {
            return serviceRequest.MessageHeader.MessageCategory == serviceResponse.MessageHeader.MessageCategory;
        }

        private bool HasMatchingServiceId(ProtocolNexoJson.TransportObjects.NexoSaleToPOIRequest serviceRequest, ProtocolNexoJson.TransportObjects.NexoSaleToPOIResponse serviceResponse)
        {
            // Case-insensitive, so "Ab12" and "aB12" match. Two null ServiceIDs compare equal;
            // null against a non-null value does not.
            return string.Equals(serviceRequest.MessageHeader.ServiceID, serviceResponse.MessageHeader.ServiceID, StringComparison.CurrentCultureIgnoreCase);
        }

        private void HandleServiceResponse(ProtocolNexoJson.TransportObjects.NexoSaleToPOIRequest serviceRequest, ProtocolNexoJson.TransportObjects.NexoSaleToPOIResponse serviceResponse)
        {
            // The match has already required equal categories, so the request property read for
            // each case belongs to the same category as the response property.
            switch (serviceResponse.MessageHeader.MessageCategory)
            {
                case MessageCategory.Login:
                    this.HandleLoginResponse(serviceRequest.MessageHeader, serviceRequest.LoginRequest, serviceResponse.MessageHeader, serviceResponse.LoginResponse);
                    break;
                case MessageCategory.Logout:
                    this.HandleLogoutResponse(serviceRequest.MessageHeader, serviceRequest.LogoutRequest, serviceResponse.MessageHeader, serviceResponse.LogoutResponse);
                    break;
                case MessageCategory.Payment:
                    this.HandlePaymentResponse(serviceRequest.MessageHeader, serviceRequest.PaymentRequest, serviceResponse.MessageHeader, serviceResponse.PaymentResponse);
                    break;
                case MessageCategory.Reversal:
                    this.HandleReversalResponse(serviceRequest.MessageHeader, serviceRequest.ReversalRequest, serviceResponse.MessageHeader, serviceResponse.ReversalResponse);
                    break;
                case MessageCategory.TransactionStatus:
                    this.HandleTransactionStatusResponse(serviceRequest.MessageHeader, serviceRequest.TransactionStatusRequest, serviceResponse.MessageHeader, serviceResponse.TransactionStatusResponse);
                    break;
                case MessageCategory.Admin:
                    this.HandleAdminResponse(serviceRequest.MessageHeader, serviceRequest.AdminRequest, serviceResponse.MessageHeader, serviceResponse.AdminResponse);
                    break;
                case MessageCategory.Reconciliation:
                    this.HandleReconciliationResponse(serviceRequest.MessageHeader, serviceRequest.ReconciliationRequest, serviceResponse.MessageHeader, serviceResponse.ReconciliationResponse);
                    break;
                case MessageCategory.CardAcquisition:
                    this.HandleCardAcquisitionResponse(serviceRequest.MessageHeader, serviceRequest.CardAcquisitionRequest, serviceResponse.MessageHeader, serviceResponse.CardAcquisitionResponse);
                    break;
                case MessageCategory.EnableService:
                    this.HandleEnableServiceResponse(serviceRequest.MessageHeader, serviceRequest.EnableServiceRequest, serviceResponse.MessageHeader, serviceResponse.EnableServiceResponse);
                    break;
                case MessageCategory.BalanceInquiry:
                    this.HandleBalanceInquiryResponse(serviceRequest.MessageHeader, serviceRequest.BalanceInquiryRequest, serviceResponse.MessageHeader, serviceResponse.BalanceInquiryResponse);
                    break;
                case MessageCategory.AccountSelection:
                    this.HandleAccountSelectionResponse(serviceRequest.MessageHeader, serviceRequest.AccountSelectionRequest, serviceResponse.MessageHeader, serviceResponse.AccountSelectionResponse);
                    break;
                case MessageCategory.AccountOperationSelection:
                    this.HandleAccountOperationSelectionResponse(serviceRequest.MessageHeader, serviceRequest.AccountOperationSelectionRequest, serviceResponse.MessageHeader, serviceResponse.AccountOperationSelectionResponse);
                    break;
                // Reached when a response matched its request but its category has no handler
                // here. Ending the service dialogue frees the session's service slot; unlike the
                // handled cases, the Service timer is not stopped on this branch.
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled service response category: '{2}'", this.GetTerminalId(), serviceResponse.MessageHeader.SaleID, serviceResponse.MessageHeader.MessageCategory);
                    this.session.EndServiceDialogue();
                    break;
            }
        }

        /// <summary>
        /// Only called after a failed match. The checks run in the same order as the match, so
        /// exactly the first failing reason is logged: no request, then category, then ServiceID.
        /// </summary>
        private void LogErrorReceivedServiceResponse(ProtocolNexoJson.TransportObjects.NexoSaleToPOIRequest serviceRequest, ProtocolNexoJson.TransportObjects.NexoSaleToPOIResponse serviceResponse)
        {
            if (serviceRequest == null)
            {
                logger.Error("TerminalId: {0}, Received unexpected service response. No service dialogue in progress. Discarding message.", this.GetTerminalId());
            }
            else if (!this.HasMatchingMessageCategory(serviceRequest, serviceResponse))
            {
                logger.Error("TerminalId: {0}, Received unexpected service response. MessageCategory mismatch. Received response MessageCategory: {1} doesn't match request MessageCategory: {2}. Discarding message.", this.GetTerminalId(), serviceResponse.MessageHeader.MessageCategory, serviceRequest.MessageHeader.MessageCategory);
            }
            else if (!this.HasMatchingServiceId(serviceRequest, serviceResponse))
            {
                logger.Error("TerminalId: {0}, Received unexpected service response. ServiceID mismatch. Received response ServiceID: {1} doesn't match request ServiceID: {2}. Discarding message.", this.GetTerminalId(), serviceResponse.MessageHeader.ServiceID, serviceRequest.MessageHeader.ServiceID);
            }
        }

        /// <summary>
        /// Each category handler below follows the same two steps: stop the Service timer, then
        /// delegate with the request header and body alongside the response header and body.
        /// </summary>
        private void HandleLoginResponse(MessageHeader requestHeader, ProtocolNexoJson.TransportObjects.NexoLoginRequest loginRequest, MessageHeader responseHeader, ProtocolNexoJson.TransportObjects.NexoLoginResponse loginResponse)
        {
            // Because the timer is stopped before delegating, it is already stopped even if the
            // delegated handler throws.
            this.sender.StopTimer(ProtocolMessageType.Service);
            // The login handler is the only service handler here that also receives
            // internalTerminalInformation.
            NexoLoginResponseHandler.Handle(this.session, this.internalTerminalInformation, requestHeader, loginRequest, responseHeader, loginResponse);
        }

        private void HandleLogoutResponse(MessageHeader requestHeader, LogoutRequest logoutRequest, MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            this.sender.StopTimer(ProtocolMessageType.Service);
            // The shared protocol handler processes the logout before any disconnect, so the
            // session sees the logout result while the transport is still open.
            Protocol.Handlers.Response.LogoutResponseHandler.Handle(this.session, requestHeader, logoutRequest, responseHeader, logoutResponse);
            this.DisconnectIfAppropriate(responseHeader, logoutResponse);
        }

        /// <summary>
        /// Closes the transport only when both hold: the terminal uses ConnectionPerSession
        /// management and the logout result is Success. Example: ConnectionPerSession with
        /// Result.Success closes; any other management type, or a failed logout, keeps the
        /// connection.
        /// </summary>
        private void DisconnectIfAppropriate(MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            bool isConnectionPerSessionMode = this.internalTerminalInformation.GetConnectionManagementType() == ConnectionManagementType.ConnectionPerSession;
            // isSuccessfulLogout already includes the mode flag, so the result is only evaluated
            // in per-session mode.
            bool isSuccessfulLogout = isConnectionPerSessionMode && this.IsSuccessfulLogout(logoutResponse);
            if (isConnectionPerSessionMode && isSuccessfulLogout)
            {
                // The terminal id here comes from the response header's POIID, not from
                // internalTerminalInformation as in the other log messages.
                logger.Info("TerminalId: {0}, EcrId: {1}, Closing transport connection after successful logout", responseHeader.POIID, responseHeader.SaleID);
                this.sender.CloseTransportConnection();
            }
        }

        private bool IsSuccessfulLogout(LogoutResponse logoutResponse)
        {
            // Expects logoutResponse.Response to be present; any result other than Success counts
            // as unsuccessful.
            return logoutResponse.Response.Result == Result.Success;
        }

        /// <summary>
        /// Payment, reversal, transaction status and account operation selection go to
        /// Nexo-specific handlers, while the remaining categories use shared handlers from
        /// Protocol.Handlers.Response.
        /// </summary>
        private void HandlePaymentResponse(MessageHeader requestHeader, ProtocolNexoJson.TransportObjects.NexoPaymentRequest paymentRequest, MessageHeader responseHeader, ProtocolNexoJson.TransportObjects.NexoPaymentResponse paymentResponse)
        {
            this.sender.StopTimer(ProtocolMessageType.Service);
            NexoPaymentResponseHandler.Handle(this.session, requestHeader, paymentRequest, responseHeader, paymentResponse);
        }

        private void HandleReversalResponse(MessageHeader requestHeader, ProtocolNexoJson.TransportObjects.NexoReversalRequest reversalRequest, MessageHeader responseHeader, ProtocolNexoJson.TransportObjects.NexoReversalResponse reversalResponse)
        {
            this.sender.StopTimer(ProtocolMessageType.Service);
            NexoReversalResponseHandler.Handle(this.session, requestHeader, reversalRequest, responseHeader, reversalResponse);
        }

        /// <summary>
        /// The request is the shared TransactionStatusRequest type, while the response is the
        /// Nexo-specific variant, matching what the Nexo transaction status handler takes.
        /// </summary>
        private void HandleTransactionStatusResponse(MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, ProtocolNexoJson.TransportObjects.NexoTransactionStatusResponse transactionStatusResponse)
        {
            this.sender.StopTimer(ProtocolMessageType.Service);
            NexoTransactionStatusResponseHandler.Handle(this.session, requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
        }

        private void HandleAdminResponse(MessageHeader requestHeader, AdminRequest adminRequest, MessageHeader responseHeader, AdminResponse adminResponse)
        {
            this.sender.StopTimer(ProtocolMessageType.Service);
            Protocol.Handlers.Response.AdminResponseHandler.Handle(this.session, requestHeader, adminRequest, responseHeader, adminResponse);
        }

        private void HandleReconciliationResponse(MessageHeader requestHeader, ReconciliationRequest reconciliationRequest, MessageHeader responseHeader, ReconciliationResponse reconciliationResponse)
        {
            this.sender.StopTimer(ProtocolMessageType.Service);
            Protocol.Handlers.Response.ReconciliationResponseHandler.Handle(this.session, requestHeader, reconciliationRequest, responseHeader, reconciliationResponse);
        }

        private void HandleCardAcquisitionResponse(MessageHeader requestHeader, CardAcquisitionRequest cardAcquisitionRequest, MessageHeader responseHeader, CardAcquisitionResponse cardAcquisitionResponse)
        {
            this.sender.StopTimer(ProtocolMessageType.Service);
            Protocol.Handlers.Response.CardAcquisitionResponseHandler.Handle(this.session, requestHeader, cardAcquisitionRequest, responseHeader, cardAcquisitionResponse);
        }

        private void HandleEnableServiceResponse(MessageHeader requestHeader, EnableServiceRequest enableServiceRequest, MessageHeader responseHeader, EnableServiceResponse enableServiceResponse)
        {
            this.sender.StopTimer(ProtocolMessageType.Service);
            Protocol.Handlers.Response.EnableServiceResponseHandler.Handle(this.session, requestHeader, enableServiceRequest, responseHeader, enableServiceResponse);
        }

        /// <summary>
        /// Balance inquiry uses the Epas transport types, named by full namespace in the signature.
        /// </summary>
        private void HandleBalanceInquiryResponse(MessageHeader requestHeader, Epas.Json.TransportObjects.BalanceInquiryRequest balanceInquiryRequest, MessageHeader responseHeader, Epas.Json.TransportObjects.BalanceInquiryResponse balanceInquiryResponse)
        {
            this.sender.StopTimer(ProtocolMessageType.Service);
            Protocol.Handlers.Response.BalanceInquiryResponseHandler.Handle(this.session, requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse);
        }

        private void HandleAccountSelectionResponse(MessageHeader requestHeader, AccountSelectionRequest accountSelectionRequest, MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse)
        {
            this.sender.StopTimer(ProtocolMessageType.Service);
            Protocol.Handlers.Response.AccountSelectionResponseHandler.Handle(this.session, requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse);
        }

        private void HandleAccountOperationSelectionResponse(MessageHeader requestHeader, ProtocolNexoJson.TransportObjects.NexoAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            this.sender.StopTimer(ProtocolMessageType.Service);
            NexoAccountOperationSelectionResponseHandler.Handle(this.session, requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
        }

        /// <summary>
        /// Device path: it mirrors the service path but uses the session's separate DeviceRequest
        /// slot and compares DeviceID instead of ServiceID.
        /// </summary>
        private void HandleReceivedDeviceResponse(ProtocolNexoJson.TransportObjects.NexoSaleToPOIResponse deviceResponse)
        {
            // Device and service requests live in separate session slots, so a device response
            // never matches the open service request and the reverse.
            var deviceRequest = this.GetDeviceRequestInProgress();
            if (deviceRequest != null && this.IsDeviceResponseMatchingRequest(deviceRequest, deviceResponse))
            {
                this.HandleDeviceResponse(deviceRequest, deviceResponse);
            }
            else
            {
                this.LogErrorReceivedDeviceResponse(deviceRequest, deviceResponse);
            }
        }

        private ProtocolNexoJson.TransportObjects.NexoSaleToPOIRequest GetDeviceRequestInProgress()
        {
            return this.session.DeviceRequest;
        }

        /// <summary>
        /// The category comparison is shared with the service path; only the id comparison differs.
        /// </summary>
        private bool IsDeviceResponseMatchingRequest(ProtocolNexoJson.TransportObjects.NexoSaleToPOIRequest deviceRequest, ProtocolNexoJson.TransportObjects.NexoSaleToPOIResponse deviceResponse)
        {
            return this.HasMatchingMessageCategory(deviceRequest, deviceResponse) && this.HasMatchingDeviceId(deviceRequest, deviceResponse);
        }

        private bool HasMatchingDeviceId(ProtocolNexoJson.TransportObjects.NexoSaleToPOIRequest deviceRequest, ProtocolNexoJson.TransportObjects.NexoSaleToPOIResponse deviceResponse)
        {
            // Same comparison rule as ServiceID: case is ignored, and two nulls compare equal.
            return string.Equals(deviceRequest.MessageHeader.DeviceID, deviceResponse.MessageHeader.DeviceID, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Only Input and Print device responses are handled; any other matched category takes the
        /// default branch.
        /// </summary>
        private void HandleDeviceResponse(ProtocolNexoJson.TransportObjects.NexoSaleToPOIRequest deviceRequest, ProtocolNexoJson.TransportObjects.NexoSaleToPOIResponse deviceResponse)
        {
            switch (deviceResponse.MessageHeader.MessageCategory)
            {
                case MessageCategory.Input:
                    this.HandleInputResponse(deviceRequest.MessageHeader, deviceRequest.InputRequest, deviceResponse.MessageHeader, deviceResponse.InputResponse);
                    break;
                case MessageCategory.Print:
                    this.HandlePrintResponse(deviceRequest.MessageHeader, deviceRequest.PrintRequest, deviceResponse.MessageHeader, deviceResponse.PrintResponse);
                    break;
                // Ending the device dialogue frees the device slot so later device responses are
                // not compared against this request; the Device timer is not stopped on this
                // branch.
                default:
                    logger.Error("TerminalId: {0}, Unhandled device response category: '{1}'", this.GetTerminalId(), deviceResponse.MessageHeader.MessageCategory);
                    this.session.EndDeviceDialogue();
                    break;
            }
        }

        /// <summary>
        /// Reports the first failing reason in match order: no device request, then category, then
        /// DeviceID.
        /// </summary>
        private void LogErrorReceivedDeviceResponse(ProtocolNexoJson.TransportObjects.NexoSaleToPOIRequest deviceRequest, ProtocolNexoJson.TransportObjects.NexoSaleToPOIResponse deviceResponse)
        {
            if (deviceRequest == null)
            {
                logger.Error("TerminalId: {0}, Received unexpected device response. No device dialogue in progress. Discarding message.", this.GetTerminalId());
            }
            else if (!this.HasMatchingMessageCategory(deviceRequest, deviceResponse))
            {
                logger.Error("TerminalId: {0}, Received unexpected device response. MessageCategory mismatch. Received response MessageCategory: {1} doesn't match request MessageCategory: {2}. Discarding message.", this.GetTerminalId(), deviceResponse.MessageHeader.MessageCategory, deviceRequest.MessageHeader.MessageCategory);
            }
            else if (!this.HasMatchingDeviceId(deviceRequest, deviceResponse))
            {
                logger.Error("TerminalId: {0}, Received unexpected device response. DeviceID mismatch. Received response DeviceID: {1} doesn't match request DeviceID: {2}. Discarding message.", this.GetTerminalId(), deviceResponse.MessageHeader.DeviceID, deviceRequest.MessageHeader.DeviceID);
            }
        }

        private void HandleInputResponse(MessageHeader requestHeader, InputRequest inputRequest, MessageHeader responseHeader, InputResponse inputResponse)
        {
            // Device responses stop the Device timer, so an open service request keeps its own
            // Service timer running.
            this.sender.StopTimer(ProtocolMessageType.Device);
            Protocol.Handlers.Response.InputResponseHandler.Handle(this.session, requestHeader, inputRequest, responseHeader, inputResponse);
        }

        private void HandlePrintResponse(MessageHeader requestHeader, PrintRequest printRequest, MessageHeader responseHeader, PrintResponse printResponse)
        {
            // Print follows the same order as input: the timer is stopped first, then the shared
            // print handler gets the session and both messages.
            this.sender.StopTimer(ProtocolMessageType.Device);
            Protocol.Handlers.Response.PrintResponseHandler.Handle(this.session, requestHeader, printRequest, responseHeader, printResponse);
        }

        /// <summary>
        /// Used only to tag log messages.
        /// </summary>
        private string GetTerminalId()
        {
            return this.internalTerminalInformation.GetTerminalId();
        }
    }
}
