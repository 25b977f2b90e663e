/*
 * Routes each response received from the terminal to a handler for its message category, after
 * checking it against the request the session currently has in progress. Service and device
 * responses take parallel paths. Each path reads the pending request from the session, requires
 * the same message category and a matching ServiceID or DeviceID, and then dispatches on category.
 * A matched response first stops the sender's timer for its message type and is then passed,
 * together with both headers and bodies and the session, to a static per-category handler.
 * Responses that do not match are logged and discarded, unknown categories are logged and end the
 * dialogue in the session, and Event-class responses are only logged.
 */
using NLog;
using System;
using Ixdara.Vim.Api;
using Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Handlers;
using Ixdara.Vim.Internal.Protocol.Handlers.Response;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers
{
    internal class EpasResponseHandler
    {
        /// <summary>
        /// The logger is named after the full type name, so its output can be filtered by this
        /// class.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasResponseHandler).ToString());

        /// <summary>
        /// The session holds the pending service and device requests that responses are matched
        /// against. It is passed on to every per-category handler and has its dialogue ended here
        /// when a category is unknown.
        /// </summary>
        private readonly EpasSession session;
        /// <summary>
        /// Supplies the terminal id used in most log lines and the connection management type
        /// checked after logout. It is also handed to the login handler.
        /// </summary>
        private readonly InternalTerminalInformation internalTerminalInformation;
        /// <summary>
        /// Used to stop the Service or Device timer once a matching response arrives, and to close
        /// the transport connection after a qualifying logout.
        /// </summary>
        private readonly IProtocolSender sender;

        public EpasResponseHandler(EpasSession session, InternalTerminalInformation internalTerminalInformation, IProtocolSender sender)
        {
            this.session = session;
            this.internalTerminalInformation = internalTerminalInformation;
            this.sender = sender;
        }

        /// <summary>
        /// Entry point for a decoded response, which is dispatched on its message class. A class
        /// other than the three listed cases passes through the switch with no action and nothing
        /// logged. An Event response is logged as an error and not processed further.
        /// </summary>
        public void Handle(EpasSaleToPOIResponse response)
        {
            switch (response.MessageHeader.MessageClass)
            {
                case MessageClass.Service:
                    HandleReceivedServiceResponse(response);
                    break;

                case MessageClass.Device:
                    HandleReceivedDeviceResponse(response);
                    break;

                case MessageClass.Event:
                    logger.Error("TerminalId: {0}, Unhandled case in switch: MessageClass.Event", GetTerminalId());
                    break;
            }
        }

        /// <summary>
        /// A service response is acted on only when a service request is pending and the response
        /// matches it. Otherwise it is just logged, and the session and timers are left untouched.
        /// </summary>
        private void HandleReceivedServiceResponse(EpasSaleToPOIResponse serviceResponse)
        {
            EpasSaleToPOIRequest serviceRequest = GetServiceRequestInProgress();
            // The null check must come first, because the matching checks read the request's
            // MessageHeader.
            if ((serviceRequest != null) && IsServiceResponseMatchingRequest(serviceRequest, serviceResponse))
            {
                HandleServiceResponse(serviceRequest, serviceResponse);
            }
            else
            {
                LogErrorReceivedServiceResponse(serviceRequest, serviceResponse);
            }
        }

        private EpasSaleToPOIRequest GetServiceRequestInProgress()
        {
            // The pending request is read from the session on every call, so matching always uses
            // whatever request the session holds at the moment the response arrives.
            return session.ServiceRequest;
        }

        /// <summary>
        /// Both the category and the ServiceID must match. The category is compared first, so a
        /// category mismatch skips the id comparison.
        /// </summary>
        private bool IsServiceResponseMatchingRequest(EpasSaleToPOIRequest serviceRequest, EpasSaleToPOIResponse serviceResponse)
        {
            return HasMatchingMessageCategory(serviceRequest, serviceResponse) && HasMatchingServiceId(serviceRequest, serviceResponse);
        }

        private bool HasMatchingMessageCategory(EpasSaleToPOIRequest serviceRequest, EpasSaleToPOIResponse serviceResponse)
        {
            return serviceRequest.MessageHeader.MessageCategory == serviceResponse.MessageHeader.MessageCategory;
        }

        private bool HasMatchingServiceId(EpasSaleToPOIRequest serviceRequest, EpasSaleToPOIResponse serviceResponse)
        {
            // The comparison ignores case under the current culture, so "abc" and "ABC" match. The
            // static String.Equals also treats two null ids as equal, while a null id and a
            // non-null id do not match.
            return String.Equals(serviceRequest.MessageHeader.ServiceID, serviceResponse.MessageHeader.ServiceID, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// The request body is read from the property for the same category as the response, which
        /// is safe only because the category match was already checked by the caller.
        /// </summary>
        private void HandleServiceResponse(EpasSaleToPOIRequest serviceRequest, EpasSaleToPOIResponse serviceResponse)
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

                case MessageCategory.AccountSelection:
                    HandleAccountSelectionResponse(serviceRequest.MessageHeader, serviceRequest.AccountSelectionRequest, serviceResponse.MessageHeader, serviceResponse.AccountSelectionResponse);
                    break;

                case MessageCategory.AccountOperationSelection:
                    HandleAccountOperationSelectionResponse(serviceRequest.MessageHeader, serviceRequest.AccountOperationSelectionRequest, serviceResponse.MessageHeader, serviceResponse.AccountOperationSelectionResponse);
                    break;

                // Unlike a mismatched response, a matched response with an unknown category ends
                // the service dialogue in the session. The service timer is not stopped on this
                // branch.
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled service response category: '{2}'", GetTerminalId(), serviceResponse.MessageHeader.SaleID, serviceResponse.MessageHeader.MessageCategory);
                    session.EndServiceDialogue();
                    break;
            }
        }

        /// <summary>
        /// The checks run in the same order as the matching logic. Because this method is only
        /// reached when the request is null or one of the checks failed, exactly one branch logs,
        /// naming the first reason found.
        /// </summary>
        private void LogErrorReceivedServiceResponse(EpasSaleToPOIRequest serviceRequest, EpasSaleToPOIResponse serviceResponse)
        {
            if (serviceRequest == null)
            {
                logger.Error("TerminalId: {0}, Received unexpected service response. No service dialogue in progress. Discarding message.", GetTerminalId());
            }
            else if (!HasMatchingMessageCategory(serviceRequest, serviceResponse))
            {
                logger.Error("TerminalId: {0}, Received unexpected service response. MessageCategory mismatch. Received response MessageCategory: {1} doesn't match request MessageCategory: {2}. Discarding message.", GetTerminalId(), serviceResponse.MessageHeader.MessageCategory, serviceRequest.MessageHeader.MessageCategory);
            }
            else if (!HasMatchingServiceId(serviceRequest, serviceResponse))
            {
                logger.Error("TerminalId: {0}, Received unexpected service response. ServiceID mismatch. Received response ServiceID: {1} doesn't match request ServiceID: {2}. Discarding message.", GetTerminalId(), serviceResponse.MessageHeader.ServiceID, serviceRequest.MessageHeader.ServiceID);
            }
        }

        /// <summary>
        /// Each handler below follows the same order: stop the timer for the message type first,
        /// then delegate to the per-category handler. The login handler is the only one that also
        /// receives the terminal information.
        /// </summary>
        private void HandleLoginResponse(MessageHeader requestHeader, EpasLoginRequest loginRequest, MessageHeader responseHeader, EpasLoginResponse loginResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            EpasLoginResponseHandler.Handle(session, internalTerminalInformation, requestHeader, loginRequest, responseHeader, loginResponse);
        }

        private void HandleLogoutResponse(MessageHeader requestHeader, LogoutRequest logoutRequest, MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            LogoutResponseHandler.Handle(session, requestHeader, logoutRequest, responseHeader, logoutResponse);
            // The disconnect check runs after the logout handler, so the session has already
            // processed the logout before the transport may be closed.
            DisconnectIfAppropriate(responseHeader, logoutResponse);
        }

        /// <summary>
        /// Closes the transport only when both conditions hold. For example, ConnectionPerSession
        /// with a Success result closes the connection. Any other management type, or any other
        /// result, leaves the connection open.
        /// </summary>
        private void DisconnectIfAppropriate(MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            if ((internalTerminalInformation.GetConnectionManagementType() == Api.TerminalInformation.TerminalConnection.ConnectionManagementType.ConnectionPerSession)
                && IsSuccessfulLogout(logoutResponse))
            {
                // This log line takes the terminal id from the response header's POIID rather than
                // from GetTerminalId, unlike the other log lines in this class.
                logger.Info("TerminalId: {0}, EcrId: {1}, Closing transport connection after successful logout", responseHeader.POIID, responseHeader.SaleID);
                sender.CloseTransportConnection();
            }
        }

        private bool IsSuccessfulLogout(LogoutResponse logoutResponse)
        {
            // Only Result.Success counts as a successful logout. Any other result value keeps the
            // connection.
            return logoutResponse.Response.Result == Result.Success;
        }

        private void HandlePaymentResponse(MessageHeader requestHeader, EpasPaymentRequest paymentRequest, MessageHeader responseHeader, EpasPaymentResponse paymentResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            EpasPaymentResponseHandler.Handle(session, requestHeader, paymentRequest, responseHeader, paymentResponse);
        }

        private void HandleReversalResponse(MessageHeader requestHeader, EpasReversalRequest reversalRequest, MessageHeader responseHeader, EpasReversalResponse reversalResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            EpasReversalResponseHandler.Handle(session, requestHeader, reversalRequest, responseHeader, reversalResponse);
        }

        private void HandleTransactionStatusResponse(MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, EpasTransactionStatusResponse transactionStatusResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            EpasTransactionStatusResponseHandler.Handle(session, requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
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
            BalanceInquiryResponseHandler.Handle(session, requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse);
        }

        private void HandleAccountSelectionResponse(MessageHeader requestHeader, AccountSelectionRequest accountSelectionRequest, MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            AccountSelectionResponseHandler.Handle(session, requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse);
        }

        private void HandleAccountOperationSelectionResponse(MessageHeader requestHeader, EpasAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            EpasAccountOperationSelectionResponseHandler.Handle(session, requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
        }

        /// <summary>
        /// The device path mirrors the service path, using the session's device request and
        /// DeviceID in place of the service request and ServiceID.
        /// </summary>
        private void HandleReceivedDeviceResponse(EpasSaleToPOIResponse deviceResponse)
        {
            EpasSaleToPOIRequest deviceRequest = GetDeviceRequestInProgress();
            if ((deviceRequest != null) && IsDeviceResponseMatchingRequest(deviceRequest, deviceResponse))
            {
                HandleDeviceResponse(deviceRequest, deviceResponse);
            }
            else
            {
                LogErrorReceivedDeviceResponse(deviceRequest, deviceResponse);
            }
        }

        /// <summary>
        /// The pending device request is tracked separately from the service request, so a device
        /// response can be matched while a service dialogue is also in progress.
        /// </summary>
        private EpasSaleToPOIRequest GetDeviceRequestInProgress()
        {
            return session.DeviceRequest;
        }

        /// <summary>
        /// The message category check is shared with the service path. Only the id comparison
        /// differs.
        /// </summary>
        private bool IsDeviceResponseMatchingRequest(EpasSaleToPOIRequest deviceRequest, EpasSaleToPOIResponse deviceResponse)
        {
            return HasMatchingMessageCategory(deviceRequest, deviceResponse) && HasMatchingDeviceId(deviceRequest, deviceResponse);
        }

        private bool HasMatchingDeviceId(EpasSaleToPOIRequest deviceRequest, EpasSaleToPOIResponse deviceResponse)
        {
            // DeviceIDs are compared the same way as ServiceIDs, ignoring case under the current
            // culture, with two nulls counting as equal.
            return string.Equals(deviceRequest.MessageHeader.DeviceID, deviceResponse.MessageHeader.DeviceID, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Only Input and Print are recognised as device categories.
        /// </summary>
        private void HandleDeviceResponse(EpasSaleToPOIRequest deviceRequest, EpasSaleToPOIResponse deviceResponse)
        {
            switch (deviceResponse.MessageHeader.MessageCategory)
            {
                case MessageCategory.Input:
                    HandleInputResponse(deviceRequest.MessageHeader, deviceRequest.InputRequest, deviceResponse.MessageHeader, deviceResponse.InputResponse);
                    break;

                case MessageCategory.Print:
                    HandlePrintResponse(deviceRequest.MessageHeader, deviceRequest.PrintRequest, deviceResponse.MessageHeader, deviceResponse.PrintResponse);
                    break;

                // An unknown device category is logged and ends the device dialogue in the
                // session. The service dialogue and the device timer are left as they are.
                default:
                    logger.Error("TerminalId: {0}, Unhandled device response category: '{1}'", GetTerminalId(), deviceResponse.MessageHeader.MessageCategory);
                    session.EndDeviceDialogue();
                    break;
            }
        }

        /// <summary>
        /// Logs the first failing reason, in the same order as the device matching checks. At most
        /// one message is written per discarded response.
        /// </summary>
        private void LogErrorReceivedDeviceResponse(EpasSaleToPOIRequest deviceRequest, EpasSaleToPOIResponse deviceResponse)
        {
            if (deviceRequest == null)
            {
                logger.Error("TerminalId: {0}, Received unexpected device response. No device dialogue in progress. Discarding message.", GetTerminalId());
            }
            else if (!HasMatchingMessageCategory(deviceRequest, deviceResponse))
            {
                logger.Error("TerminalId: {0}, Received unexpected device response. MessageCategory mismatch. Received response MessageCategory: {1} doesn't match request MessageCategory: {2}. Discarding message.", GetTerminalId(), deviceResponse.MessageHeader.MessageCategory, deviceRequest.MessageHeader.MessageCategory);
            }
            else if (!HasMatchingDeviceId(deviceRequest, deviceResponse))
            {
                logger.Error("TerminalId: {0}, Received unexpected device response. DeviceID mismatch. Received response DeviceID: {1} doesn't match request DeviceID: {2}. Discarding message.", GetTerminalId(), deviceResponse.MessageHeader.DeviceID, deviceRequest.MessageHeader.DeviceID);
            }
        }

        private void HandleInputResponse(MessageHeader requestHeader, InputRequest inputRequest, MessageHeader responseHeader, InputResponse inputResponse)
        {
            // Device responses stop the Device timer, not the Service timer, so a pending service
            // request keeps its own timeout running.
            sender.StopTimer(ProtocolMessageType.Device);
            InputResponseHandler.Handle(session, requestHeader, inputRequest, responseHeader, inputResponse);
        }

        private void HandlePrintResponse(MessageHeader requestHeader, PrintRequest printRequest, MessageHeader responseHeader, PrintResponse printResponse)
        {
            sender.StopTimer(ProtocolMessageType.Device);
            PrintResponseHandler.Handle(session, requestHeader, printRequest, responseHeader, printResponse);
        }

        /// <summary>
        /// Supplies the terminal id for log messages. It is read from the terminal information on
        /// each call rather than cached.
        /// </summary>
        private string GetTerminalId()
        {
            return internalTerminalInformation.GetTerminalId();
        }

    }
}
