/*
 * Connects the register-side API to a payment terminal. Each public request first checks that
 * ECR's state in a shared session map. A refused request is reported straight to its result
 * listener; otherwise a creator builds a SaleToPOIRequest, the request is recorded as the
 * session's in-progress service or device dialogue, and it goes to the event queue with a timeout
 * handler. Bytes from the transport become Received events on that same queue. On connection loss,
 * timers stop, the session map is reset and the API listener is told on a new thread.
 * SetTerminalInformation and Initialise must run before requests or transport callbacks, since
 * those read the terminal serial and the queue.
 */
using System;
using System.Threading;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Events;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Epas.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Handlers;
using Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    /// <summary>
    /// Serves as both the API-facing protocol handler and the listener for transport connection
    /// events, so requests go out and responses come in through the same object. The session map
    /// and the capability wrapper are built once here and handed to the event queue, so both sides
    /// share one view of each ECR's dialogue state.
    /// </summary>
    internal class VimEpasProtocolHandler : IVimProtocolHandler, IVimTransportConnectionListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(VimEpasProtocolHandler).ToString());

        /// <summary>
        /// Set directly by SetTransportHandler, or by HandoverTransport when empty. It is passed to
        /// the event queue when Initialise first creates it, and UnInitialise closes the connection
        /// through it.
        /// </summary>
        private IVimTransportHandler transportHandler;

        /// <summary>
        /// May stay null; connection and send-failure notifications then only log an error and are
        /// dropped.
        /// </summary>
        private IVimApiListener apiListener;

        /// <summary>
        /// Null until Initialise. The transport callbacks, request sending, UnInitialise and print
        /// handling use it without a null check, so Initialise has to run before any of them.
        /// </summary>
        private VimEpasProtocolEventQueue eventQueue;

        /// <summary>
        /// Null until SetTerminalInformation. GetTerminalId, every request creator and both event
        /// builders read it, so a call that reaches them earlier throws NullReferenceException.
        /// </summary>
        private TerminalInformation terminalInformation;

        /// <summary>
        /// Holds one session per ECR id: its logged-out flag and its in-progress service and device
        /// requests. Every guard reads it. The event queue gets the same instance, and connection
        /// loss resets it.
        /// </summary>
        private readonly VimEpasSessionMap sessionMap = new VimEpasSessionMap();

        /// <summary>
        /// Wraps the current terminal information for capability checks such as barcode scan and
        /// document printing. SetTerminalInformation keeps it in step with terminalInformation.
        /// </summary>
        private readonly VimEpasTerminalInformation epasTerminalInformation = new VimEpasTerminalInformation();

        #region IVimProtocolHandler implementation

        /// <summary>
        /// Replaces the reference outright. HandoverTransport instead delegates to an existing
        /// handler.
        /// </summary>
        public void SetTransportHandler(IVimTransportHandler transportHandler)
        {
            this.transportHandler = transportHandler;
        }

        public IVimTransportHandler GetTransportHandler()
        {
            return transportHandler;
        }

        /// <summary>
        /// With a handler already present, the current one is asked to hand over to the new one,
        /// and this field keeps pointing at the current handler. Only when none is set yet is the
        /// new handler stored here.
        /// </summary>
        public void HandoverTransport(IVimTransportHandler transportHandler)
        {
            if (this.transportHandler != null)
            {
                this.transportHandler.Handover(transportHandler);
            }
            else
            {
                this.transportHandler = transportHandler;
            }
        }

        /// <summary>
        /// If the queue already exists, it gets the new listener as well. Before Initialise only
        /// the field changes, because the queue has not been built yet.
        /// </summary>
        public void SetApiListener(IVimApiListener apiListener)
        {
            this.apiListener = apiListener;
            if (this.eventQueue != null)
            {
                this.eventQueue.SetApiListener(apiListener);
            }
        }

        /// <summary>
        /// Starts the event queue through StartEventQueueThread. A second call reuses the existing
        /// queue and calls Start on it again.
        /// </summary>
        public void Initialise()
        {
            logger.Info("TerminalId:{0} Epas protocol handler is initialising...", GetTerminalId());
            StartEventQueueThread();
        }

        /// <summary>
        /// The order matters. Aborts for ongoing dialogues are queued first, followed by a
        /// one-second pause. Only then are the queue and the transport closed, so the aborts are
        /// issued while the queue is still open.
        /// </summary>
        public void UnInitialise()
        {
            logger.Info("TerminalId:{0} Epas protocol handler is uninitialising...", GetTerminalId());
            CancelOngoingSaleDialogueIfAny();
            CloseEventQueue();
            CloseTransportConnection();
        }

        /// <summary>
        /// Login uses its own guard rather than the logged-out check, so a logged-out ECR can still
        /// log in. When refused, the listener has already been told by the guard, and the warning
        /// only records it.
        /// </summary>
        public void Login(LoginParameters param, ILoginResultListener resultListener)
        {
            if (NotifyIfNotAllowedToLogin(param, resultListener))
            {
                logger.Warn("TerminalId:{0} EcrId:{1} Not allowed to start login request.",
                    GetTerminalId(), param.EcrId);
                return;
            }
            SendLoginRequest(param, resultListener);
        }

        /// <summary>
        /// A logout for an ECR that is already logged out is reported to the listener as a
        /// successful logout, not an error. A logout while any dialogue is running is reported as
        /// busy.
        /// </summary>
        public void Logout(LogoutParameters param, ILogoutResultListener resultListener)
        {
            if (NotifyIfNotAllowedToLogout(param, resultListener))
            {
                logger.Warn("TerminalId:{0} EcrId:{1} Not allowed to start logout request.",
                    GetTerminalId(), param.EcrId);
                return;
            }
            SendLogoutRequest(param, resultListener);
        }

        /// <summary>
        /// Same pattern as every guarded entry point: the NotifyIfNotAllowed method reports the
        /// refusal to the listener and returns true, and the caller then only returns.
        /// </summary>
        public void StartTransaction(TransactionParameters param, ITransactionResultListener resultListener)
        {
            if (NotifyIfNotAllowedToStartTransaction(param, resultListener))
            {
                logger.Warn("TerminalId:{0} EcrId:{1} Not allowed to start transaction request.",
                    GetTerminalId(), param.EcrId);
                return;
            }
            SendTransactionRequest(param, resultListener);
        }

        /// <summary>
        /// Unlike Login, Logout and StartTransaction, a refusal here is not logged; the guard's
        /// listener call is the only trace.
        /// </summary>
        public void StartAdmin(AdminParameters adminParameters, IAdminResultListener resultListener)
        {
            if (NotifyIfNotAllowedToStartAdmin(adminParameters, resultListener))
                return;

            SendAdminRequest(adminParameters, resultListener);
        }

        public void StartReconciliation(ReconciliationParameters reconciliationParameters, IReconciliationResultListener resultListener)
        {
            if (NotifyIfNotAllowedToStartReconciliation(reconciliationParameters, resultListener))
                return;

            SendReconciliationRequest(reconciliationParameters, resultListener);
        }

        /// <summary>
        /// Only the logged-out state is checked, so a status query can be started while another
        /// sale dialogue is still in progress, and it is then recorded as the session's service
        /// dialogue.
        /// </summary>
        public void TransactionStatus(TransactionStatusParameters transactionStatusParameters, ITransactionStatusResultListener resultListener)
        {
            if (NotifyIfNotAllowedToStartTransactionStatus(transactionStatusParameters, resultListener))
                return;

            SendTransactionStatusRequest(transactionStatusParameters, resultListener);
        }

        /// <summary>
        /// No listener takes part. An abort is dropped with only a warning when the ECR is logged
        /// out or has no service or device dialogue running. It is sent without a timeout handler
        /// and is not recorded as a dialogue.
        /// </summary>
        public void Abort(AbortParameters abortParameters)
        {
            var ecrId = abortParameters.EcrId;

            if (IsLoggedOut(ecrId))
            {
                logger.Warn("EcrId:{0} Abort discarded, logged out!", ecrId);
                return;
            }

            if (!IsSaleDialogueInProgress(ecrId))
            {
                logger.Warn("EcrId:{0} Abort discarded, no dialog in progress!", ecrId);
                return;
            }

            SendAbortRequest(abortParameters);
        }

        /// <summary>
        /// Only barcode input is handled. Any other input type is just logged, and resultListener
        /// receives no callback.
        /// </summary>
        public void StartInput(InputParameters inputParameters, IInputResultListener resultListener)
        {
            if (inputParameters.InputType == InputType.Barcode)
            {
                SendBarcodeScanRequest(inputParameters, resultListener);
            }
            else
            {
                logger.Warn("TerminalId:{0} EcrId:{1} Start Input of type {2} is called, but not supported.",
                    GetTerminalId(), inputParameters.EcrId, inputParameters.InputType);
            }
        }

        /// <summary>
        /// Printing is not sent as a single request from here; after the guard, PrintDialogHandler
        /// drives the exchange.
        /// </summary>
        public void StartTerminalPrint(PrintParameters printParameters, IPrintResultListener resultListener)
        {
            if (NotifyIfNotAllowedToStartPrint(printParameters, resultListener))
                return;

            HandlePrintDialog(printParameters, resultListener);
        }

        public void GetCardInfo(CardInfoParameters cardInfoParameters, ICardInfoResultListener resultListener)
        {
            if (NotifyIfNotAllowedToStartGetCardInfo(cardInfoParameters, resultListener))
                return;

            SendCardAcquisitionRequest(cardInfoParameters, resultListener);
        }

        /// <summary>
        /// A context reset goes to the terminal as an enable-service request, and its outcome is
        /// reported through EnableServiceResponseHandler.
        /// </summary>
        public void ResetContext(ResetContextParameters resetContextParameters, IResetContextResultListener resultListener)
        {
            if (NotifyIfNotAllowedToStartResetContext(resetContextParameters, resultListener))
                return;

            SendResetContextRequest(resetContextParameters, resultListener);
        }

        /// <summary>
        /// Like the other service requests, this is refused when the ECR is logged out or already
        /// has a service or device dialogue running.
        /// </summary>
        public void StartBalanceInquiry(BalanceInquiryParameters balanceInquiryParameters, IBalanceInquiryResultListener resultListener)
        {
            if (NotifyIfNotAllowedToStartBalanceInquiry(balanceInquiryParameters, resultListener))
                return;

            SendBalanceInquiryRequest(balanceInquiryParameters, resultListener);
        }

        public void StartAccountSelection(AccountSelectionParameters accountSelectionParameters, IAccountSelectionResultListener resultListener)
        {
            if (NotifyIfNotAllowedToStartAccountSelection(accountSelectionParameters, resultListener))
                return;

            SendAccountSelectionRequest(accountSelectionParameters, resultListener);
        }

        public void StartAccountOperationSelection(AccountOperationSelectionParameters accountOperationSelectionParameters, IAccountOperationSelectionResultListener resultListener)
        {
            if (NotifyIfNotAllowedToStartAccountOperationSelection(accountOperationSelectionParameters, resultListener))
                return;

            SendAccountOperationSelectionRequest(accountOperationSelectionParameters, resultListener);
        }
        #endregion IVimProtocolHandler implementation

        #region ITransportConnectionListener implementation

        /// <summary>
        /// All pending request timers are stopped and the session map is reset, so no in-progress
        /// dialogue or logged-out flag outlives the failed attempt. Unlike OnConnectionClosed, the
        /// connected-terminal count is not decreased here.
        /// </summary>
        public void OnConnectFailed()
        {
            eventQueue.StopAllTimers();
            sessionMap.Reset();
            NotifyConnectionChangedEvent(ConnectionChangedEventType.ConnectFailed);
        }

        /// <summary>
        /// The raw bytes are decoded as UTF-8 text and queued as a Received event. Interpreting the
        /// message is left to the event queue rather than done on the transport's calling thread.
        /// </summary>
        public void OnDataReceived(VimTransportData data)
        {
            var protocolEvent
                = CreateReceivedEvent(data.Bytes);

            eventQueue.NotifyEvent(protocolEvent);
        }

        /// <summary>
        /// Decreases the global connected-terminal count, then clears timers and sessions as
        /// OnConnectFailed does, and reports the close type instead of the connect-failure type.
        /// </summary>
        public void OnConnectionClosed()
        {
            VimTerminalConnected.DecreaseCount();
            eventQueue.StopAllTimers();
            sessionMap.Reset();
            NotifyConnectionChangedEvent(ConnectionChangedEventType.Closed);
        }

        /// <summary>
        /// Only the reason reaches the API listener; the data that failed to send is not inspected.
        /// </summary>
        public void OnSendFailed(VimTransportData data, string reason)
        {
            NotifySendMessageFailed(reason);
        }
        #endregion ITransportConnectionListener

        /// <summary>
        /// An abort is sent for each ECR id the session map reports with an ongoing sale request.
        /// Each abort header is taken from that ECR's in-progress request. The one-second wait runs
        /// even when the loop sent nothing, which adds a second to every UnInitialise.
        /// </summary>
        private void CancelOngoingSaleDialogueIfAny()
        {
            foreach (string ecrId in sessionMap.GetOngoingSaleRequests())
            {
                var parameters
                    = new AbortParameters.Builder()
                        .EcrId(ecrId).Build();

                SendAbortRequest(parameters);
            }
            SleepForOneSecond();
        }

        /// <summary>
        /// An exception from Thread.Sleep, such as an interrupt, is logged and swallowed, so
        /// shutdown continues with closing the queue and the transport.
        /// </summary>
        private void SleepForOneSecond()
        {
            try
            {
                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Failed to sleep");
            }
        }

        /// <summary>
        /// The listener is called on a new thread, so a slow or blocking listener does not hold up
        /// the transport callback that reported the failure. With one thread per notification, two
        /// quick failures may reach the listener in either order.
        /// </summary>
        private void NotifySendMessageFailed(string reason)
        {
            if (apiListener == null)
            {
                logger.Error("apiListener missing! Cannot notify ECR about failure to send message: {0}", reason);
                return;
            }

            var communicationErrorEvent
                = BuildSendMessageFailedEvent(reason);

            logger.Error("Notify ECR about communication error: {0}", communicationErrorEvent);

            new Thread(() =>
            {
                apiListener.OnCommunicationErrorEvent(communicationErrorEvent);
            }).Start();
        }

        /// <summary>
        /// The timestamp is local time from DateTime.Now, and the terminal id is the serial number,
        /// so terminalInformation must be set by now.
        /// </summary>
        private CommunicationErrorEvent BuildSendMessageFailedEvent(String reason)
        {
            return new CommunicationErrorEvent.Builder()
                .TerminalId(terminalInformation.SerialNumber)
                .Timestamp(DateTime.Now)
                .Details(reason)
                .Type(CommunicationErrorType.SendMessageToTerminalFailed)
                .Build();
        }

        /// <summary>
        /// Uses the same new-thread delivery as NotifySendMessageFailed, logged at warning level.
        /// The event is built before the thread starts, so it records the state at the time of the
        /// change.
        /// </summary>
        private void NotifyConnectionChangedEvent(ConnectionChangedEventType eventType)
        {
            if (apiListener == null)
            {
                logger.Error("apiListener missing! Cannot notify ECR about connection change: {0}", eventType);
                return;
            }

            var connectionChangedEvent
                  = BuildConnectionChangedEvent(eventType);

            logger.Warn("Notify ECR about connection change: {0}", connectionChangedEvent);

            new Thread(() =>
            {
                apiListener.OnConnectionChangedEvent(connectionChangedEvent);
            }).Start();
        }

        /// <summary>
        /// Carries the whole terminal information object as well as its serial number as the
        /// terminal id.
        /// </summary>
        private ConnectionChangedEvent BuildConnectionChangedEvent(ConnectionChangedEventType eventType)
        {
            return new ConnectionChangedEvent.Builder()
                    .Timestamp(DateTime.Now)
                    .TerminalInformation(terminalInformation)
                    .TerminalId(terminalInformation.SerialNumber)
                    .Type(eventType).Build();
        }

        /// <summary>
        /// The null timeout listener means an abort never triggers a timeout callback. Because no
        /// dialogue is recorded, the dialogue it aborts stays the session's in-progress request.
        /// </summary>
        private void SendAbortRequest(AbortParameters abortParameters)
        {
            var request = CreateAbortRequest(abortParameters);
            SendRequest(request, VimProtocolMessageType.Service, null);
        }

        /// <summary>
        /// The dialogue is recorded in the session before sending. A response that arrives at once
        /// then finds its request in progress, and the guards already refuse a second request from
        /// the same ECR.
        /// </summary>
        private void SendCardAcquisitionRequest(CardInfoParameters cardInfoParameters, ICardInfoResultListener resultListener)
        {
            var request = CreateCardAcquisitionRequest(cardInfoParameters);
            SetServiceRequestInProgress(request, resultListener);

            var serviceTimeoutHandler = CreateDefaultServiceTimeoutHandler(cardInfoParameters.EcrId, resultListener);
            SendRequest(request, VimProtocolMessageType.Service, serviceTimeoutHandler);
        }

        private void SendResetContextRequest(ResetContextParameters resetContextParameters, IResetContextResultListener resultListener)
        {
            // The creator is for enable-service, even though the caller asked for a context reset.
            var request = CreateEnableServiceRequest(resetContextParameters);
            SetServiceRequestInProgress(request, resultListener);

            var serviceTimeoutHandler = CreateDefaultServiceTimeoutHandler(resetContextParameters.EcrId, resultListener);
            SendRequest(request, VimProtocolMessageType.Service, serviceTimeoutHandler);
        }

        private void SendBalanceInquiryRequest(BalanceInquiryParameters balanceInquiryParameters, IBalanceInquiryResultListener resultListener)
        {
            var request = CreateBalanceInquiryRequest(balanceInquiryParameters);
            SetServiceRequestInProgress(request, resultListener);

            var serviceTimeoutHandler = CreateDefaultServiceTimeoutHandler(balanceInquiryParameters.EcrId, resultListener);
            SendRequest(request, VimProtocolMessageType.Service, serviceTimeoutHandler);
        }

        private void SendAccountSelectionRequest(AccountSelectionParameters accountSelectionParameters, IAccountSelectionResultListener resultListener)
        {
            var request = CreateAccountSelectionRequest(accountSelectionParameters);
            SetServiceRequestInProgress(request, resultListener);

            var serviceTimeoutHandler = CreateDefaultServiceTimeoutHandler(accountSelectionParameters.EcrId, resultListener);
            SendRequest(request, VimProtocolMessageType.Service, serviceTimeoutHandler);
        }

        private void SendAccountOperationSelectionRequest(AccountOperationSelectionParameters accountOperationSelectionParameters, IAccountOperationSelectionResultListener resultListener)
        {
            var request = CreateAccountOperationSelectionRequest(accountOperationSelectionParameters);
            SetServiceRequestInProgress(request, resultListener);

            var serviceTimeoutHandler = CreateDefaultServiceTimeoutHandler(accountOperationSelectionParameters.EcrId, resultListener);
            SendRequest(request, VimProtocolMessageType.Service, serviceTimeoutHandler);
        }

        /// <summary>
        /// The guard runs here, not in StartInput, because only barcode input gets one. The request
        /// is recorded as a device dialogue, and its timeout handler is the device variant instead
        /// of the service one.
        /// </summary>
        private void SendBarcodeScanRequest(InputParameters inputParameters, IInputResultListener resultListener)
        {
            if (NotifyIfNotAllowedToScan(inputParameters, resultListener))
                return;

            var request = CreateBarcodeScanRequest(inputParameters);
            SetDeviceRequestInProgress(request, resultListener);

            var deviceTimeoutHandler = CreateDefaultDeviceTimeoutHandler(inputParameters.EcrId, resultListener);
            SendRequest(request, VimProtocolMessageType.Device, deviceTimeoutHandler);
        }

        /// <summary>
        /// PrintDialogHandler receives this ECR's session and the shared event queue, and runs the
        /// print exchange itself. No request is recorded here and no timeout handler is created.
        /// </summary>
        private void HandlePrintDialog(PrintParameters printParameters, IPrintResultListener resultListener)
        {
            var printDialogHandler =
                new PrintDialogHandler(printParameters, terminalInformation,
                sessionMap.GetSession(printParameters.EcrId), eventQueue, resultListener);

            printDialogHandler.StartHandling();
        }

        private void SendTransactionStatusRequest(TransactionStatusParameters transactionStatusParameters, ITransactionStatusResultListener resultListener)
        {
            var request = CreateTransactionStatusRequest(transactionStatusParameters);
            SetServiceRequestInProgress(request, resultListener);

            var serviceTimeoutHandler = CreateDefaultServiceTimeoutHandler(transactionStatusParameters.EcrId, resultListener);
            SendRequest(request, VimProtocolMessageType.Service, serviceTimeoutHandler);
        }

        private void SendAdminRequest(AdminParameters adminParameters, IAdminResultListener resultListener)
        {
            var request = CreateAdminRequest(adminParameters);
            SetServiceRequestInProgress(request, resultListener);

            var serviceTimeoutHandler = CreateDefaultServiceTimeoutHandler(adminParameters.EcrId, resultListener);
            SendRequest(request, VimProtocolMessageType.Service, serviceTimeoutHandler);
        }

        private void SendReconciliationRequest(ReconciliationParameters reconciliationParameters, IReconciliationResultListener resultListener)
        {
            var request = CreateReconciliationRequest(reconciliationParameters);
            SetServiceRequestInProgress(request, resultListener);

            var serviceTimeoutHandler = CreateDefaultServiceTimeoutHandler(reconciliationParameters.EcrId, resultListener);
            SendRequest(request, VimProtocolMessageType.Service, serviceTimeoutHandler);
        }

        /// <summary>
        /// Transactions alone get a TransactionTimeoutHandler instead of the default service one.
        /// The timeout value passed to the queue is still the same default used by every request.
        /// </summary>
        private void SendTransactionRequest(TransactionParameters parameters, ITransactionResultListener resultListener)
        {
            var request = CreateTransactionRequest(parameters);
            SetServiceRequestInProgress(request, resultListener);

            var timeoutHandler = CreateTransactionTimeoutHandler(parameters.EcrId, resultListener);
            SendRequest(request, VimProtocolMessageType.Service, timeoutHandler);
        }

        private void SendLogoutRequest(LogoutParameters logoutParameters, ILogoutResultListener resultListener)
        {
            var request = CreateLogoutRequest(logoutParameters);
            SetServiceRequestInProgress(request, resultListener);

            var serviceTimeoutHandler = CreateDefaultServiceTimeoutHandler(logoutParameters.EcrId, resultListener);
            SendRequest(request, VimProtocolMessageType.Service, serviceTimeoutHandler);
        }

        private void SendLoginRequest(LoginParameters loginParameters, ILoginResultListener resultListener)
        {
            var request = CreateLoginRequest(loginParameters);
            SetServiceRequestInProgress(request, resultListener);

            var serviceTimeoutHandler = CreateDefaultServiceTimeoutHandler(loginParameters.EcrId, resultListener);
            SendRequest(request, VimProtocolMessageType.Service, serviceTimeoutHandler);
        }

        /// <summary>
        /// Unlike the other service guards, there is no in-progress check, so only a logged-out ECR
        /// is refused.
        /// </summary>
        private bool NotifyIfNotAllowedToStartTransactionStatus(TransactionStatusParameters Params, ITransactionStatusResultListener resultListener)
        {
            var ecrId = Params.EcrId;

            if (IsLoggedOut(ecrId))
            {
                TransactionStatusResponseHandler.NotifyLoggedOut(Params, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The only check is IsAllowedToStartLoginRequest. A device dialogue, or a login already
        /// pending, does not block a new login; any other service dialogue does.
        /// </summary>
        private bool NotifyIfNotAllowedToLogin(LoginParameters Params, ILoginResultListener resultListener)
        {
            var ecrId = Params.EcrId;

            if (!IsAllowedToStartLoginRequest(ecrId))
            {
                LoginResponseHandler.NotifyNotAllowed(Params, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The logged-out check runs first, so a logged-out ECR that also has a dialogue running is
        /// reported as logged out, not as not-allowed.
        /// </summary>
        private bool NotifyIfNotAllowedToStartAdmin(AdminParameters Params, IAdminResultListener resultListener)
        {
            var ecrId = Params.EcrId;

            if (IsLoggedOut(ecrId))
            {
                AdminResponseHandler.NotifyLoggedOut(Params, GetTerminalId(), resultListener);
                return true;
            }
            if (!IsAllowedToStartServiceDialogue(ecrId))
            {
                AdminResponseHandler.NotifyNotAllowed(Params, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        private bool NotifyIfNotAllowedToStartReconciliation(ReconciliationParameters Params, IReconciliationResultListener resultListener)
        {
            var ecrId = Params.EcrId;

            if (IsLoggedOut(ecrId))
            {
                ReconciliationResponseHandler.NotifyLoggedOut(Params, GetTerminalId(), resultListener);
                return true;
            }

            if (!IsAllowedToStartServiceDialogue(ecrId))
            {
                ReconciliationResponseHandler.NotifyNotAllowed(Params, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        private bool NotifyIfNotAllowedToStartTransaction(TransactionParameters Params, ITransactionResultListener resultListener)
        {
            var ecrId = Params.EcrId;

            if (IsLoggedOut(ecrId))
            {
                TransactionResponseHandler.NotifyLoggedOut(Params, GetTerminalId(), resultListener);
                return true;
            }
            if (!IsAllowedToStartServiceDialogue(ecrId))
            {
                TransactionResponseHandler.NotifyNotAllowed(Params, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The order decides the answer. Logged out gives success, and busy is reported only for a
        /// logged-in ECR with a service or device dialogue running.
        /// </summary>
        private bool NotifyIfNotAllowedToLogout(LogoutParameters logoutParams, ILogoutResultListener resultListener)
        {
            var ecrId = logoutParams.EcrId;
            if (IsLoggedOut(ecrId))
            {
                LogoutResponseHandler.NotifyLoggedOutSuccessful(logoutParams, GetTerminalId(), resultListener);
                return true;
            }
            if (!IsAllowedToStartServiceDialogue(ecrId))
            {
                LogoutResponseHandler.NotifyBusy(logoutParams, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The checks run in this order: logged out, busy with any sale dialogue, then the
        /// terminal's barcode capability. The first match decides which notification the listener
        /// gets, so a logged-out ECR on a terminal without a scanner still hears "logged out".
        /// </summary>
        private bool NotifyIfNotAllowedToScan(InputParameters parameters, IInputResultListener resultListener)
        {
            var ecrId = parameters.EcrId;

            if (IsLoggedOut(ecrId))
            {
                InputResponseHandler.NotifyLoggedOut(parameters, GetTerminalId(), resultListener);
                return true;
            }
            if (IsSaleDialogueInProgress(ecrId))
            {
                InputResponseHandler.NotifyBusy(parameters, GetTerminalId(), resultListener);
                return true;
            }
            if (!DoesTerminalSupportBarcodeScan())
            {
                InputResponseHandler.NotifyUnavailableService(parameters, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks the wrapped terminal information whether the terminal advertises the barcode-scan
        /// capability.
        /// </summary>
        private bool DoesTerminalSupportBarcodeScan()
        {
            return epasTerminalInformation.IsCapabilitySupported(POICapabilities.BarcodeScan);
        }

        /// <summary>
        /// Mirrors NotifyIfNotAllowedToScan: logged out, then busy, then missing document-printing
        /// capability, each reported through PrintResponseHandler.
        /// </summary>
        private bool NotifyIfNotAllowedToStartPrint(PrintParameters parameters, IPrintResultListener resultListener)
        {
            var ecrId = parameters.EcrId;

            if (IsLoggedOut(ecrId))
            {
                PrintResponseHandler.NotifyLoggedOut(parameters, GetTerminalId(), resultListener);
                return true;
            }
            if (IsSaleDialogueInProgress(ecrId))
            {
                PrintResponseHandler.NotifyBusy(parameters, GetTerminalId(), resultListener);
                return true;
            }
            if (!DoesTerminalSupportPrinting())
            {
                PrintResponseHandler.NotifyUnavailableService(parameters, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The capability checked is document printing; the result depends on terminal information
        /// set earlier.
        /// </summary>
        private bool DoesTerminalSupportPrinting()
        {
            return epasTerminalInformation.IsCapabilitySupported(POICapabilities.PrinterDocument);
        }

        private bool NotifyIfNotAllowedToStartGetCardInfo(CardInfoParameters Params, ICardInfoResultListener resultListener)
        {
            var ecrId = Params.EcrId;

            if (IsLoggedOut(ecrId))
            {
                CardAcquisitionResponseHandler.NotifyLoggedOut(Params, GetTerminalId(), resultListener);
                return true;
            }

            if (!IsAllowedToStartServiceDialogue(ecrId))
            {
                CardAcquisitionResponseHandler.NotifyNotAllowed(Params, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        private bool NotifyIfNotAllowedToStartResetContext(ResetContextParameters Params, IResetContextResultListener resultListener)
        {
            var ecrId = Params.EcrId;

            if (IsLoggedOut(ecrId))
            {
                EnableServiceResponseHandler.NotifyLoggedOut(Params, GetTerminalId(), resultListener);
                return true;
            }

            if (!IsAllowedToStartServiceDialogue(ecrId))
            {
                EnableServiceResponseHandler.NotifyNotAllowed(Params, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        private bool NotifyIfNotAllowedToStartBalanceInquiry(BalanceInquiryParameters Params, IBalanceInquiryResultListener resultListener)
        {
            var ecrId = Params.EcrId;

            if (IsLoggedOut(ecrId))
            {
                BalanceInquiryResponseHandler.NotifyLoggedOut(Params, GetTerminalId(), resultListener);
                return true;
            }

            if (!IsAllowedToStartServiceDialogue(ecrId))
            {
                BalanceInquiryResponseHandler.NotifyNotAllowed(Params, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        private bool NotifyIfNotAllowedToStartAccountSelection(AccountSelectionParameters Params, IAccountSelectionResultListener resultListener)
        {
            var ecrId = Params.EcrId;

            if (IsLoggedOut(ecrId))
            {
                AccountSelectionResponseHandler.NotifyLoggedOut(Params, GetTerminalId(), resultListener);
                return true;
            }

            if (!IsAllowedToStartServiceDialogue(ecrId))
            {
                AccountSelectionResponseHandler.NotifyNotAllowed(Params, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        private bool NotifyIfNotAllowedToStartAccountOperationSelection(AccountOperationSelectionParameters Params, IAccountOperationSelectionResultListener resultListener)
        {
            var ecrId = Params.EcrId;

            if (IsLoggedOut(ecrId))
            {
                AccountOperationSelectionResponseHandler.NotifyLoggedOut(Params, GetTerminalId(), resultListener);
                return true;
            }

            if (!IsAllowedToStartServiceDialogue(ecrId))
            {
                AccountOperationSelectionResponseHandler.NotifyNotAllowed(Params, GetTerminalId(), resultListener);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The session is looked up by the parameters' EcrId and passed to the timeout handler,
        /// which is then given to the queue together with the request.
        /// </summary>
        private DefaultServiceTimeoutHandler CreateDefaultServiceTimeoutHandler(String ecrId, ITimeoutListener resultListener)
        {
            var session = sessionMap.GetSession(ecrId);
            return new DefaultServiceTimeoutHandler(session, resultListener);
        }

        private DefaultDeviceTimeoutHandler CreateDefaultDeviceTimeoutHandler(String ecrId, ITimeoutListener resultListener)
        {
            var session = sessionMap.GetSession(ecrId);
            return new DefaultDeviceTimeoutHandler(session, resultListener);
        }

        private TransactionTimeoutHandler CreateTransactionTimeoutHandler(string ecrId, ITransactionResultListener resultListener)
        {
            var session = sessionMap.GetSession(ecrId);
            return new TransactionTimeoutHandler(session, resultListener);
        }

        /// <summary>
        /// A service dialogue takes precedence over a device dialogue. With neither in progress it
        /// returns null, and the abort creator receives a null header. Abort reaches this point
        /// only after IsSaleDialogueInProgress returned true; the shutdown loop relies on the
        /// session map's list of ongoing sale requests.
        /// </summary>
        private MessageHeader GetMessageHeaderOfRequestInProgress(string ecrId)
        {
            if (IsSaleServiceDialogueInProgress(ecrId))
            {
                return sessionMap.GetSession(ecrId).SaleServiceRequest.MessageHeader;
            }
            if (IsSaleDeviceDialogueInProgress(ecrId))
            {
                return sessionMap.GetSession(ecrId).SaleDeviceRequest.MessageHeader;
            }
            return null;
        }

        /// <summary>
        /// The session is found by the SaleID that the creator wrote into the request header, while
        /// the guards and timeout handlers use the parameters' EcrId. Both reach the same session
        /// only when the two values match.
        /// </summary>
        private void SetServiceRequestInProgress(SaleToPOIRequest request, IResultListener resultListener)
        {
            sessionMap.GetSession(request.MessageHeader.SaleID).StartSaleServiceDialogue(request, resultListener);
        }

        private void SetDeviceRequestInProgress(SaleToPOIRequest request, IResultListener resultListener)
        {
            sessionMap.GetSession(request.MessageHeader.SaleID).StartSaleDeviceDialogue(request, resultListener);
        }

        private bool IsLoggedOut(string ecrId)
        {
            return sessionMap.GetSession(ecrId).LoggedOut;
        }

        /// <summary>
        /// Example: with no service dialogue in progress, login is allowed. With a pending login,
        /// it is allowed again. With a pending transaction or admin request, it is refused.
        /// Short-circuit evaluation means IsLoginDialogueInProgress runs only when a service
        /// dialogue exists.
        /// </summary>
        private bool IsAllowedToStartLoginRequest(string ecrId)
        {
            return !IsSaleServiceDialogueInProgress(ecrId) || IsLoginDialogueInProgress(ecrId);
        }

        /// <summary>
        /// Refuses a new service dialogue while either a service or a device dialogue is running,
        /// so each ECR has at most one dialogue of any kind at a time through these guards.
        /// </summary>
        private bool IsAllowedToStartServiceDialogue(string ecrId)
        {
            var result = !IsSaleDialogueInProgress(ecrId);

            return result;
        }

        /// <summary>
        /// Reads the in-progress service request's header directly. IsAllowedToStartLoginRequest,
        /// its only caller, reaches it only after a service dialogue was found to be in progress.
        /// </summary>
        private bool IsLoginDialogueInProgress(string ecrId)
        {
            return sessionMap.GetSession(ecrId).SaleServiceRequest.MessageHeader.MessageCategory
                    == MessageCategory.Login;
        }

        /// <summary>
        /// True if either kind of dialogue is running. Abort, the print and scan guards and
        /// IsAllowedToStartServiceDialogue all use this combined check.
        /// </summary>
        private bool IsSaleDialogueInProgress(string ecrId)
        {
            return IsSaleServiceDialogueInProgress(ecrId) || IsSaleDeviceDialogueInProgress(ecrId);
        }

        private bool IsSaleServiceDialogueInProgress(string ecrId)
        {
            return sessionMap.GetSession(ecrId).IsSaleServiceDialogueInProgress();
        }

        private bool IsSaleDeviceDialogueInProgress(string ecrId)
        {
            return sessionMap.GetSession(ecrId).IsSaleDeviceDialogueInProgress();
        }

        #region TerminalInformation

        /// <summary>
        /// Both fields are updated together, so request creators, terminal ids and capability
        /// checks read the same information. The event queue already holds the wrapper, so it sees
        /// the change as well.
        /// </summary>
        public void SetTerminalInformation(TerminalInformation terminalInformation)
        {
            this.terminalInformation = terminalInformation;
            this.epasTerminalInformation.TerminalInformation = terminalInformation;
        }

        /// <summary>
        /// Throws if SetTerminalInformation has not been called yet; every guard passes this value
        /// to its notification.
        /// </summary>
        private String GetTerminalId()
        {
            return terminalInformation.SerialNumber;
        }
        #endregion

        #region Connection
        /// <summary>
        /// Called last in UnInitialise, after the aborts and queue closure.
        /// </summary>
        private void CloseTransportConnection()
        {
            transportHandler.CloseConnection();
        }

        /// <summary>
        /// Closes the queue after the shutdown aborts have been handed to it.
        /// </summary>
        private void CloseEventQueue()
        {
            eventQueue.Close();
        }
        #endregion

        #region Creator
        /// <summary>
        /// Each creator is built fresh with the current terminal information, so a later
        /// SetTerminalInformation applies to the next request without rebuilding anything.
        /// </summary>
        private SaleToPOIRequest CreateTransactionStatusRequest(TransactionStatusParameters transactionStatusParameters)
        {
            var transactionStatusRequestCreator = new TransactionStatusRequestCreator(terminalInformation);

            return transactionStatusRequestCreator.Create(transactionStatusParameters);
        }

        private SaleToPOIRequest CreateCardAcquisitionRequest(CardInfoParameters cardInfoParameters)
        {
            var cardAcquisitionRequestCreator = new CardAcquisitionRequestCreator(terminalInformation);

            return cardAcquisitionRequestCreator.Create(cardInfoParameters);
        }

        private SaleToPOIRequest CreateEnableServiceRequest(ResetContextParameters resetContextParameters)
        {
            var enableServiceRequestCreator = new EnableServiceRequestCreator(terminalInformation);

            return enableServiceRequestCreator.Create(resetContextParameters);
        }

        private SaleToPOIRequest CreateBalanceInquiryRequest(BalanceInquiryParameters balanceInquiryParameters)
        {
            var balanceInquiryRequestCreator = new BalanceInquiryRequestCreator(terminalInformation);

            return balanceInquiryRequestCreator.Create(balanceInquiryParameters);
        }

        private SaleToPOIRequest CreateAccountSelectionRequest(AccountSelectionParameters accountSelectionParameters)
        {
            var accountSelectionRequestCreator = new AccountSelectionRequestCreator(terminalInformation);

            return accountSelectionRequestCreator.Create(accountSelectionParameters);
        }

        private SaleToPOIRequest CreateAccountOperationSelectionRequest(AccountOperationSelectionParameters accountOperationSelectionParameters)
        {
            var accountOperationSelectionRequestCreator = new AccountOperationSelectionRequestCreator(terminalInformation);

            return accountOperationSelectionRequestCreator.Create(accountOperationSelectionParameters);
        }

        private SaleToPOIRequest CreateBarcodeScanRequest(InputParameters inputParameters)
        {
            var inputRequestCreator = new InputRequestCreator(terminalInformation);

            return inputRequestCreator.CreateBarcodeScanRequest(inputParameters);
        }

        private SaleToPOIRequest CreateAdminRequest(AdminParameters adminParameters)
        {
            var adminRequestCreator = new AdminRequestCreator(terminalInformation);

            return adminRequestCreator.Create(adminParameters);
        }

        private SaleToPOIRequest CreateReconciliationRequest(ReconciliationParameters reconciliationParameters)
        {
            var reconciliationRequestCreator = new ReconciliationRequestCreator(terminalInformation);

            return reconciliationRequestCreator.Create(reconciliationParameters);
        }

        private SaleToPOIRequest CreateTransactionRequest(TransactionParameters transactionParameters)
        {
            var transactionRequestCreator = new TransactionRequestCreator(terminalInformation);

            return transactionRequestCreator.Create(transactionParameters);
        }

        private SaleToPOIRequest CreateLogoutRequest(LogoutParameters logoutParameters)
        {
            var logoutRequestCreator = new LogoutRequestCreator(terminalInformation);

            return logoutRequestCreator.Create(logoutParameters);
        }

        private SaleToPOIRequest CreateLoginRequest(LoginParameters loginParameters)
        {
            var loginRequestCreator = new LoginRequestCreator(terminalInformation);

            return loginRequestCreator.Create(loginParameters);
        }

        /// <summary>
        /// Unlike the other creators, abort also needs the header of the request being aborted,
        /// taken from the ECR's in-progress service or device dialogue.
        /// </summary>
        private SaleToPOIRequest CreateAbortRequest(AbortParameters abortParameters)
        {
            var messageHeader = GetMessageHeaderOfRequestInProgress(abortParameters.EcrId);

            var abortRequestCreator = new AbortRequestCreator(terminalInformation);

            return abortRequestCreator.Create(abortParameters, messageHeader);
        }
        #endregion

        /// <summary>
        /// Every request uses the session's default timeout in seconds. Only the timeout listener
        /// differs by request kind, and it is null for aborts.
        /// </summary>
        private void SendRequest(SaleToPOIRequest request, VimProtocolMessageType type, ITimeoutListener timeoutListener)
        {
            this.eventQueue.SendRequest(request, type, VimEpasSession.DefaultTimeOutInSeconds, timeoutListener);
        }

        /// <summary>
        /// The payload is carried as text in the event's Load; no parsing happens here.
        /// </summary>
        private VimProtocolEvent CreateReceivedEvent(byte[] bytes)
        {
            var protocolEvent = new VimProtocolEvent(VimProtocolEventType.Received);

            var message
                = BytesUtil.ConvertUTF8BytesToString(bytes);

            protocolEvent.Load = message;

            return protocolEvent;
        }

        /// <summary>
        /// The queue is created lazily, once, with the shared session map, the capability wrapper
        /// and the transport handler current at that moment. Later calls only start it again.
        /// </summary>
        private void StartEventQueueThread()
        {
            if (eventQueue == null)
            {
                eventQueue = new VimEpasProtocolEventQueue(sessionMap, this.epasTerminalInformation, transportHandler);
            }
            eventQueue.Start();
        }
    }
}
