/*
 * Routes each response received from the terminal to a handler for its message category, after
 * checking that the response answers the request the session has in progress. Service and device
 * responses are checked separately. A service response must match the pending service request by
 * ServiceID, and a device response must match the pending device request by DeviceID. A response
 * that fails its check is only logged. Each category handler stops the sender's timer for its
 * message type, then passes the stored request and the received response to a new per-category
 * handler built on the shared session. ResponseHandler keeps no mutable state of its own: the
 * pending requests and both dialogue flags live in the session.
 */
using System;
using NLog;
using Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Api.TerminalInformation.TerminalConnection;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Account;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.BalanceInquiry;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.BalanceInquiry;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers
{
    internal class ResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(ResponseHandler).ToString());

        /// <summary>
        /// Shared with every per-category handler created below. It holds the pending service and
        /// device requests and reports whether each dialogue is in progress.
        /// </summary>
        private readonly EpasSession session;
        /// <summary>
        /// Supplies the terminal id for log lines and the connection management type checked before
        /// disconnecting. It is also passed to the login handler, which is the only handler that
        /// receives it.
        /// </summary>
        private readonly EpasTerminalInformation epasTerminalInformation;
        /// <summary>
        /// Used to stop the response timer for the matched message type, and to close the transport
        /// connection after a successful logout.
        /// </summary>
        private readonly IEpasProtocolSender sender;

        public ResponseHandler(EpasSession session, EpasTerminalInformation epasTerminalInformation, IEpasProtocolSender sender)
        {
            this.session = session;
            this.epasTerminalInformation = epasTerminalInformation;
            this.sender = sender;
        }

        /// <summary>
        /// Dispatches on the header's message class. A class other than Service or Device matches
        /// no case, so the response is dropped without a log entry.
        /// </summary>
        public void Handle(SaleToPOIResponse response)
        {
            switch (response.MessageHeader.MessageClass)
            {
                case MessageClass.Service:
                    HandleReceivedServiceResponse(response); break;
                case MessageClass.Device:
                    HandleReceivedDeviceResponse(response); break;
            }
        }

        private void HandleReceivedDeviceResponse(SaleToPOIResponse response)
        {
            // Both a running device dialogue and a matching DeviceID are required. Otherwise the
            // reason is logged and the session is left unchanged.
            if (IsAllowedToHandleDeviceResponse(response))
            {
                HandleDeviceResponse(response);
            }
            else
            {
                LogErrorReceivedDeviceResponse(response);
            }
        }

        private void HandleReceivedServiceResponse(SaleToPOIResponse serviceResponse)
        {
            // A stale or foreign service response is only logged, and the dialogue keeps running,
            // so the matching response can still be accepted later.
            if (IsResponseToCurrentServiceRequest(serviceResponse))
            {
                // Order matters here. The category handler and the logout check both read the
                // session while the dialogue is still open, and the service dialogue is ended only
                // after both have run. The dialogue is ended even when the category was unknown
                // and only logged.
                HandleServiceResponse(serviceResponse);
                DisconnectIfAppropriate(serviceResponse);
                EndServiceDialogue();
            }
            else
            {
                LogErrorReceivedServiceResponse(serviceResponse);
            }
        }

        /// <summary>
        /// Reports which of the two checks in IsResponseToCurrentServiceRequest failed. The second
        /// branch runs only when a dialogue is in progress, so the session's pending request can be
        /// read for the log line.
        /// </summary>
        private void LogErrorReceivedServiceResponse(SaleToPOIResponse serviceResponse)
        {
            if (!IsSaleServiceDialogueInProgress())
            {
                logger.Error("TerminalId:{0} Received unexpected service response. No service request in progress", GetTerminalId());
            }
            else if (!IsMatchingServiceIdWithServiceRequestInProgress(serviceResponse.MessageHeader.ServiceID))
            {
                logger.Error(
                    "TerminalId:{0} Received unexpected service response. ServiceID mismatch. Request service id:{1} Received service id:{2}",
                    GetTerminalId(),
                    session.SaleServiceRequest.MessageHeader.ServiceID,
                    serviceResponse.MessageHeader.ServiceID);
            }
        }

        /// <summary>
        /// Device counterpart of the service logging above. It logs either that no device dialogue
        /// is running, or both DeviceIDs when they differ.
        /// </summary>
        private void LogErrorReceivedDeviceResponse(SaleToPOIResponse serviceResponse)
        {
            if (!IsSaleDeviceDialogueInProgress())
            {
                logger.Error("TerminalId:{0} Received unexpected device response. No device request in progress", GetTerminalId());
            }
            else if (!IsMatchingDeviceIdWithDeviceRequestInProgress(serviceResponse.MessageHeader.DeviceID))
            {
                logger.Error(
                    "TerminalId:{0} Received unexpected device response. DeviceID mismatch. Request device id:{1} Received device id:{2}",
                    GetTerminalId(),
                    session.SaleDeviceRequest.MessageHeader.DeviceID,
                    serviceResponse.MessageHeader.DeviceID);
            }
        }

        private void HandleServiceResponse(SaleToPOIResponse serviceResponse)
        {
            // The pending request is fetched once. Each case pairs the response body with the
            // request body of the same category, taken from the response header's category. For
            // example, a Payment response is paired with the stored PaymentRequest, whatever other
            // bodies the request may hold.
            SaleToPOIRequest serviceRequestInProgress = GetServiceRequestInProgress();

            switch (serviceResponse.MessageHeader.MessageCategory)
            {
                case MessageCategory.Login:
                    HandleLoginResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.LoginRequest, serviceResponse.MessageHeader, serviceResponse.LoginResponse);
                    break;
                case MessageCategory.Logout:
                    HandleLogoutResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.LogoutRequest, serviceResponse.MessageHeader, serviceResponse.LogoutResponse);
                    break;
                case MessageCategory.Payment:
                    HandlePaymentResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.PaymentRequest, serviceResponse.MessageHeader, serviceResponse.PaymentResponse);
                    break;
                case MessageCategory.Reversal:
                    HandleReversalResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.ReversalRequest, serviceResponse.MessageHeader, serviceResponse.ReversalResponse);
                    break;
                case MessageCategory.TransactionStatus:
                    HandleTransactionStatusResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.TransactionStatusRequest, serviceResponse.MessageHeader, serviceResponse.TransactionStatusResponse);
                    break;
                case MessageCategory.Admin:
                    HandleAdminResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.AdminRequest, serviceResponse.MessageHeader, serviceResponse.AdminResponse);
                    break;
                case MessageCategory.Reconciliation:
                    HandleReconciliationResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.ReconciliationRequest, serviceResponse.MessageHeader, serviceResponse.ReconciliationResponse);
                    break;
                case MessageCategory.Input:
                    // Input can also arrive as a service response. Passing Service makes the
                    // sender stop the service timer rather than the device timer used on the
                    // device path.
                    HandleInputResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.InputRequest, serviceResponse.MessageHeader, serviceResponse.InputResponse, ProtocolMessageType.Service);
                    break;
                case MessageCategory.CardAcquisition:
                    HandleCardAcquisitionResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.CardAcquisitionRequest, serviceResponse.MessageHeader, serviceResponse.CardAcquisitionResponse);
                    break;
                case MessageCategory.EnableService:
                    HandleEnableServiceResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.EnableServiceRequest, serviceResponse.MessageHeader, serviceResponse.EnableServiceResponse);
                    break;
                case MessageCategory.BalanceInquiry:
                    HandleBalanceInquiryResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.BalanceInquiryRequest, serviceResponse.MessageHeader, serviceResponse.BalanceInquiryResponse);
                    break;
                case MessageCategory.AccountSelection:
                    HandleAccountSelectionResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.AccountSelectionRequest, serviceResponse.MessageHeader, serviceResponse.AccountSelectionResponse);
                    break;
                case MessageCategory.AccountOperationSelection:
                    HandleAccountOperationSelectionResponse(serviceRequestInProgress.MessageHeader, serviceRequestInProgress.AccountOperationSelectionRequest, serviceResponse.MessageHeader, serviceResponse.AccountOperationSelectionResponse);
                    break;
                default:
                    // For an unknown category, no timer is stopped and no handler runs. The caller
                    // still checks for logout and ends the service dialogue.
                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled service response category:{2}",
                    GetTerminalId(),
                    serviceResponse.MessageHeader.SaleID,
                    serviceResponse.MessageHeader.MessageCategory);
                    break;
            }
        }

        private void HandleDeviceResponse(SaleToPOIResponse deviceResponse)
        {
            // Unlike the service path, the device dialogue is ended inside the individual cases,
            // not by the caller.
            SaleToPOIRequest deviceRequestInProgress = GetDeviceRequestInProgress();

            switch (deviceResponse.MessageHeader.MessageCategory)
            {
                case MessageCategory.Input:
                    HandleInputResponse(deviceRequestInProgress.MessageHeader, deviceRequestInProgress.InputRequest, deviceResponse.MessageHeader, deviceResponse.InputResponse, ProtocolMessageType.Device);
                    // Runs after the input handler, so that handler still sees the device dialogue
                    // as in progress.
                    session.EndSaleDeviceDialogue();
                    break;
                case MessageCategory.Print:
                    // On this path the device dialogue is not ended by this method, only the
                    // device timer is stopped.
                    HandlePrintResponse(deviceRequestInProgress.MessageHeader, deviceRequestInProgress.PrintRequest, deviceResponse.MessageHeader, deviceResponse.PrintResponse, ProtocolMessageType.Device);
                    break;
                default:
                    logger.Error(
                        "TerminalId:{0} Unhandled device response category:{1}",
                        GetTerminalId(),
                        deviceResponse.MessageHeader.MessageCategory);
                    // An unknown device category still ends the device dialogue, but the device
                    // timer is not stopped.
                    session.EndSaleDeviceDialogue();
                    break;
            }

        }

        /// <summary>
        /// Shared by the service and device paths. messageType decides which of the sender's timers
        /// is stopped.
        /// </summary>
        private void HandleInputResponse(MessageHeader requestHeader, InputRequest inputRequest, MessageHeader responseHeader, InputResponse inputResponse, ProtocolMessageType messageType)
        {
            // The timer is stopped before delegating, so stopping it does not depend on the
            // delegated handler returning normally.
            sender.StopTimer(messageType);

            InputResponseHandler handler = new InputResponseHandler(session);
            handler.Handle(requestHeader, inputRequest, responseHeader, inputResponse);
        }

        private void HandlePrintResponse(MessageHeader requestHeader, PrintRequest printRequest, MessageHeader responseHeader, PrintResponse printResponse, ProtocolMessageType messageType)
        {
            sender.StopTimer(messageType);

            PrintResponseHandler handler = new PrintResponseHandler(session);
            handler.Handle(requestHeader, printRequest, responseHeader, printResponse);
        }

        private void HandleCardAcquisitionResponse(MessageHeader requestHeader, CardAcquisitionRequest cardAcquisitionRequest, MessageHeader responseHeader, CardAcquisitionResponse cardAcquisitionResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);

            // A new handler is created for every response, so no state carries over between
            // responses except what the session holds.
            CardAcquisitionResponseHandler handler = new CardAcquisitionResponseHandler(session);
            handler.Handle(requestHeader, cardAcquisitionRequest, responseHeader, cardAcquisitionResponse);
        }

        private void HandleEnableServiceResponse(MessageHeader requestHeader, EnableServiceRequest enableServiceRequest, MessageHeader responseHeader, EnableServiceResponse enableServiceResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);

            EnableServiceResponseHandler handler = new EnableServiceResponseHandler(session);
            handler.Handle(requestHeader, enableServiceRequest, responseHeader, enableServiceResponse);
        }

        private void HandleBalanceInquiryResponse(MessageHeader requestHeader, BalanceInquiryRequest balanceInquiryRequest, MessageHeader responseHeader, BalanceInquiryResponse balanceInquiryResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            BalanceInquiryResponseHandler handler = new BalanceInquiryResponseHandler(session);
            handler.Handle(requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse);
        }

        private void HandleAccountSelectionResponse(MessageHeader requestHeader, AccountSelectionRequest accountSelectionRequest, MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            AccountSelectionResponseHandler handler = new AccountSelectionResponseHandler(session);
            handler.Handle(requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse);
        }

        private void HandleAccountOperationSelectionResponse(MessageHeader requestHeader, AccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);
            AccountOperationSelectionResponseHandler handler = new AccountOperationSelectionResponseHandler(session);
            handler.Handle(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
        }

        private void HandleAdminResponse(MessageHeader requestHeader, Json.TransportObjects.Request.AdminRequest adminRequest, MessageHeader responseHeader, Json.TransportObjects.Response.AdminResponse adminResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);

            AdminResponseHandler handler = new AdminResponseHandler(session);
            handler.Handle(requestHeader, adminRequest, responseHeader, adminResponse);
        }

        private void HandleReconciliationResponse(MessageHeader requestHeader, Json.TransportObjects.Request.ReconciliationRequest reconciliationRequest, MessageHeader responseHeader, Json.TransportObjects.Response.ReconciliationResponse reconciliationResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);

            ReconciliationResponseHandler handler = new ReconciliationResponseHandler(session);
            handler.Handle(requestHeader, reconciliationRequest, responseHeader, reconciliationResponse);
        }

        /// <summary>
        /// Login is the only category whose handler receives the terminal information in addition
        /// to the session.
        /// </summary>
        private void HandleLoginResponse(MessageHeader requestHeader, Json.TransportObjects.Request.LoginRequest loginRequest, MessageHeader responseHeader, Json.TransportObjects.Response.LoginResponse loginResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);

            LoginResponseHandler handler = new LoginResponseHandler(session, epasTerminalInformation);
            handler.Handle(requestHeader, loginRequest, responseHeader, loginResponse);
        }

        private void HandleLogoutResponse(MessageHeader requestHeader, Json.TransportObjects.Request.LogoutRequest logoutRequest, MessageHeader responseHeader, Json.TransportObjects.Response.LogoutResponse logoutResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);

            LogoutResponseHandler handler = new LogoutResponseHandler(session);
            handler.Handle(requestHeader, logoutRequest, responseHeader, logoutResponse);
        }

        /// <summary>
        /// Reversal and payment responses both go to TransactionResponseHandler, each through the
        /// Handle overload for its request and response types.
        /// </summary>
        private void HandleReversalResponse(MessageHeader requestHeader, Json.TransportObjects.Request.ReversalRequest reversalRequest, MessageHeader responseHeader, Json.TransportObjects.Response.ReversalResponse reversalResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);

            TransactionResponseHandler handler = new TransactionResponseHandler(session);
            handler.Handle(requestHeader, reversalRequest, responseHeader, reversalResponse);
        }

        private void HandlePaymentResponse(MessageHeader requestHeader, Json.TransportObjects.Request.Payment.PaymentRequest paymentRequest, MessageHeader responseHeader, Json.TransportObjects.Response.Payment.PaymentResponse paymentResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);

            TransactionResponseHandler handler = new TransactionResponseHandler(session);

            handler.Handle(requestHeader, paymentRequest, responseHeader, paymentResponse);
        }

        private void HandleTransactionStatusResponse(MessageHeader requestHeader, Json.TransportObjects.Request.TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, Json.TransportObjects.Response.TransactionStatusResponse transactionStatusResponse)
        {
            sender.StopTimer(ProtocolMessageType.Service);

            TransactionStatusResponseHandler handler = new TransactionStatusResponseHandler(session);

            handler.Handle(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
        }

        /// <summary>
        /// Closes the transport only when connections are managed per session and the response is a
        /// successful logout. For example, a logout whose Result is not Success, or any payment
        /// response, leaves the connection open. Under any other connection management type, even a
        /// successful logout keeps the connection.
        /// </summary>
        private void DisconnectIfAppropriate(SaleToPOIResponse response)
        {
            if (epasTerminalInformation.GetConnectionManagementType() == ConnectionManagementType.ConnectionPerSession)
            {
                if (IsSuccessfulLogout(response))
                {
                    // The terminal id logged here is the response header's POIID, not the id from
                    // epasTerminalInformation used elsewhere.
                    logger.Info("TerminalId:{0} EcrId:{1} Closing transport connection after successful logout", response.MessageHeader.POIID, response.MessageHeader.SaleID);
                    sender.CloseTransportConnection();
                }
            }
        }

        private bool IsSuccessfulLogout(SaleToPOIResponse response)
        {
            // Each level is null-checked in turn, so a partial or malformed logout response yields
            // false instead of throwing.
            return response != null
                   && response.MessageHeader != null
                   && response.MessageHeader.MessageCategory == MessageCategory.Logout
                   && response.LogoutResponse != null
                   && response.LogoutResponse.Response != null
                   && response.LogoutResponse.Response.Result == Json.TransportObjects.Response.Result.Success;
        }

        private void EndServiceDialogue()
        {
            session.EndSaleServiceDialogue();
        }

        private bool IsResponseToCurrentServiceRequest(SaleToPOIResponse serviceResponse)
        {
            // The && short-circuits, so the ID comparison, which dereferences the session's
            // pending request, runs only while a service dialogue is in progress.
            return IsSaleServiceDialogueInProgress()
                && IsMatchingServiceIdWithServiceRequestInProgress(serviceResponse.MessageHeader.ServiceID);
        }

        private bool IsAllowedToHandleDeviceResponse(SaleToPOIResponse serviceResponse)
        {
            // Same short-circuit guard for the device side. The pending device request is read
            // only while a device dialogue is in progress.
            return IsSaleDeviceDialogueInProgress()
                && IsMatchingDeviceIdWithDeviceRequestInProgress(serviceResponse.MessageHeader.DeviceID);
        }

        private bool IsMatchingServiceIdWithServiceRequestInProgress(string serviceID)
        {
            SaleToPOIRequest serviceRequestInProgress = GetServiceRequestInProgress();
            // Case is ignored under the current culture, so "abc1" matches "ABC1". Two null IDs
            // also compare equal, while a null ID never matches a non-null one.
            return string.Equals(serviceID, serviceRequestInProgress.MessageHeader.ServiceID, StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsMatchingDeviceIdWithDeviceRequestInProgress(string deviceId)
        {
            SaleToPOIRequest deviceRequestInProgress = session.SaleDeviceRequest;
            // Same culture-aware, case-insensitive comparison as for ServiceID. Here the session's
            // device request is read directly rather than through GetDeviceRequestInProgress.
            return string.Equals(deviceId, deviceRequestInProgress.MessageHeader.DeviceID, StringComparison.CurrentCultureIgnoreCase);
        }

        private SaleToPOIRequest GetServiceRequestInProgress()
        {
            return session.SaleServiceRequest;
        }

        private SaleToPOIRequest GetDeviceRequestInProgress()
        {
            return session.SaleDeviceRequest;
        }

        private bool IsSaleServiceDialogueInProgress()
        {
            return session.IsSaleServiceDialogueInProgress();
        }

        private bool IsSaleDeviceDialogueInProgress()
        {
            return session.IsSaleDeviceDialogueInProgress();
        }

        private string GetTerminalId()
        {
            return epasTerminalInformation.GetTerminalId();
        }
    }
}
