/*
 * Turns calls from the cash-register side (login, logout, transactions, admin, input, print and
 * the other requests) into request messages, serialises them to JSON and passes them to the
 * transport. All outgoing sends, received data, timer expiries, connection closures and the
 * terminate request become events on one blocking queue, which a single background thread consumes
 * in order. Per-ECR sessions in the session map record whether that ECR is logged out and whether
 * a service or device dialogue is open. The public start methods check that state under a shared
 * lock and either report a failure to the caller's listener or record the dialogue and queue the
 * send with a timeout. Initialise must run before sends reach the transport, because the loop
 * discards events queued before it starts. Connection changes, send failures and timeouts reach
 * listeners on newly created threads.
 */
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.SignatureCapture;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.Events;
using Ixdara.Vim.Api.Configuration;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Handlers;
using Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Handlers;
using Ixdara.Vim.Internal.Protocol.Handlers.Response;
using Ixdara.Vim.Internal.SystemInformationCollector;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.Util;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using TransactionType = Ixdara.Vim.Api.Common.TransactionType;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    internal class EpasProtocolHandler : IProtocolHandler, IProtocolSender, ITransportConnectionListener
    {
        /// <summary>
        /// Each handler instance writes to the same logger, named after this class.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasProtocolHandler).ToString());

        /// <summary>
        /// Set when the event loop thread is started and set back to null by that thread when its
        /// loop ends, so a later Initialise can start a fresh one.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Loop condition of the event thread; it is reset to true on each start and set to false
        /// only when a Terminate event is handled on that thread.
        /// </summary>
        private bool keepRunning = true;
        /// <summary>
        /// Unbounded queue with many producers (API callers, transport callbacks, timer callbacks)
        /// and exactly one consumer, the event loop thread.
        /// </summary>
        private readonly BlockingCollection<ProtocolEvent> eventQueue = new BlockingCollection<ProtocolEvent>();
        /// <summary>
        /// Runs the protocol timeouts; each is started when its send event is handled and is
        /// stopped by message type when a timeout fires or a response handler stops it.
        /// </summary>
        private readonly ProtocolTimer timer = new ProtocolTimer();

        /// <summary>
        /// Holds one session per ECR id, created by the Epas session factory; it is reset whenever
        /// the connection fails, closes or is handed over, which drops every open dialogue.
        /// </summary>
        private readonly SessionMap<EpasSession> sessionMap = new SessionMap<EpasSession>(new EpasSessionFactory());

        /// <summary>
        /// Built once from the config's debug flag and shared with every message, dialogue and
        /// timeout handler this class creates.
        /// </summary>
        private readonly EpasMessageEnvelopeConverter messageConverter;
        private readonly VimConfig vimConfig;
        private readonly SystemInformation systemInformation;
        /// <summary>
        /// Wraps the terminal information; the connection initiation type and capability checks
        /// used by the start methods are read from it.
        /// </summary>
        private readonly InternalTerminalInformation internalTerminalInformation = new InternalTerminalInformation();
        /// <summary>
        /// Not readonly, because HandoverTransport adopts a new transport when none is set.
        /// </summary>
        private ITransportHandler transportHandler;
        private readonly TerminalInformation terminalInformation;
        /// <summary>
        /// May stay null until SetApiListener is called; every notification path checks for null
        /// and only logs when it is missing.
        /// </summary>
        private IVimApiListener apiListener;
        /// <summary>
        /// Serialises the check-then-start sequence of the public request methods, so two callers
        /// for the same ECR cannot both pass the in-progress check and both open a dialogue.
        /// </summary>
        private readonly Object syncLock = new Object();

        /// <summary>
        /// Stores the collaborators, creates the JSON converter and registers this instance as the
        /// transport's connection listener, so data, closure and failure callbacks arrive here.
        /// </summary>
        public EpasProtocolHandler(
            VimConfig vimConfig,
            SystemInformation systemInformation,
            ITransportHandler transportHandler,
            TerminalInformation terminalInformation)
        {
            this.vimConfig = vimConfig;
            this.systemInformation = systemInformation;
            this.transportHandler = transportHandler;
            this.terminalInformation = terminalInformation;

            messageConverter = new EpasMessageEnvelopeConverter(vimConfig.DebugMode);
            // From this call on, transport callbacks can arrive, possibly before Initialise has
            // started the event loop.
            transportHandler.SetTransportConnectionListener(this);

            internalTerminalInformation.TerminalInformation = terminalInformation;
        }

        /// <summary>
        /// Stops every timer and clears all sessions before switching transport, so no dialogue or
        /// timeout from the old connection survives. If a transport is already set, the change is
        /// delegated to its Handover method and the field keeps the old reference; only when none
        /// is set is the new one adopted directly. No connection-changed event is raised here.
        /// </summary>
        public void HandoverTransport(ITransportHandler transportHandler)
        {
            StopAllTimers();
            sessionMap.Reset();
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
        /// The listener stored here is handed to each message handler at receive time and used for
        /// connection and send-failure notifications.
        /// </summary>
        public void SetApiListener(IVimApiListener apiListener)
        {
            this.apiListener = apiListener;
        }

        /// <summary>
        /// Starts the event loop; a second call while the thread is alive only logs and returns.
        /// </summary>
        public void Initialise()
        {
            logger.Info("TerminalId: {0}, Epas protocol handler is initialising...", GetTerminalId());
            StartProtocolHandlerThread();
        }

        /// <summary>
        /// Order matters: aborts for ongoing sales are queued first, then the terminate event
        /// queued behind them, so the loop handles the aborts before it stops; only then is the
        /// transport closed and uninitialised.
        /// </summary>
        public void UnInitialise()
        {
            logger.Info("TerminalId: {0}, Epas protocol handler is uninitialising...", GetTerminalId());
            CancelOngoingSaleDialogueIfAny();

            StopProtocolHandlerThread();
            CloseTransportConnection();
            if (transportHandler != null) { transportHandler.UnInitialise(); }
        }

        /// <summary>
        /// Queues one abort per ECR that has a sale in progress, each built with the header of that
        /// ECR's open request. The one-second pause after the loop gives the event thread time to
        /// hand the queued aborts to the transport before UnInitialise closes the connection. With
        /// no ongoing sales nothing is sent and there is no pause. These aborts bypass the lock and
        /// the in-progress checks that Abort applies.
        /// </summary>
        private void CancelOngoingSaleDialogueIfAny()
        {
            List<string> ecrSet = sessionMap.GetOngoingSaleRequests();
            if (ecrSet.Count > 0)
            {
                foreach (string ecrId in ecrSet)
                {
                    AbortParameters abortParameters = new AbortParameters.Builder()
                            .EcrId(ecrId)
                            .Build();
                    SendAbortRequest(abortParameters);
                }
                SleepForOneSecond();
            }
        }

        /// <summary>
        /// Any exception from the sleep, such as an interrupt, is logged and swallowed so
        /// uninitialising carries on.
        /// </summary>
        private void SleepForOneSecond()
        {
            try
            {
                Thread.Sleep(1000);
            }
            catch (Exception e)
            {
                logger.Warn(e, "Failed to sleep");
            }
        }

        /// <summary>
        /// Check and send happen under the lock, so the login dialogue is recorded before another
        /// caller can test for it.
        /// </summary>
        public void Login(LoginParameters loginParameters, ILoginResultListener resultListener)
        {
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToLogin(loginParameters, resultListener))
                {
                    logger.Warn("TerminalId: {0}, EcrId: {1}, Not allowed to start login request.", GetTerminalId(), loginParameters.EcrId);
                    return;
                }
                SendLoginRequest(loginParameters, resultListener);
            }
        }

        /// <summary>
        /// Returns true after the listener has been told the reason, false when the login may go
        /// ahead. NotAllowed is checked before TemporaryUnavailable. A logged-out ECR is not
        /// refused here, since logging in is what changes that state.
        /// </summary>
        private bool NotifyIfNotAllowedToLogin(LoginParameters param, ILoginResultListener resultListener)
        {
            if (!IsAllowedToStartLoginRequest(param.EcrId))
            {
                string details = null;
                EpasLoginResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, details);
                return true;
            }
            // With a terminal-initiated connection there is nothing to send on until the terminal
            // connects, so the request fails at once as temporarily unavailable.
            if (IsTerminalInitiatedConnection() && !transportHandler.IsConnected())
            {
                string details = null;
                EpasLoginResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.TemporaryUnavailable, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A login is allowed when no dialogue is open, or when the open dialogue is itself a login
        /// and the connection is terminal-initiated, in which case the new login replaces the
        /// pending one. Example: ECR with a pending login, terminal-initiated connection: allowed;
        /// same state on a connection the ECR initiated: refused as NotAllowed.
        /// </summary>
        private bool IsAllowedToStartLoginRequest(string ecrId)
        {
            return !IsDialogueInProgress(ecrId) ||
                  (IsLoginDialogueInProgress(ecrId) && IsTerminalInitiatedConnection());
        }

        /// <summary>
        /// The request is read only while a service dialogue is open; without one the service
        /// request may not be set.
        /// </summary>
        private bool IsLoginDialogueInProgress(string ecrId)
        {
            // An open device dialogue never counts as a login, even if the service check fails.
            return IsServiceDialogueInProgress(ecrId) && sessionMap.GetSession(ecrId).ServiceRequest.MessageHeader.MessageCategory == MessageCategory.Login;
        }

        /// <summary>
        /// Compares the initiation type from the internal terminal information against
        /// TerminalInitiated; any other value counts as not terminal-initiated.
        /// </summary>
        private bool IsTerminalInitiatedConnection()
        {
            return internalTerminalInformation.GetConnectionInitiationType() == ConnectionInitiationType.TerminalInitiated;
        }

        /// <summary>
        /// The dialogue is recorded before the send event is queued, so by the time the loop
        /// transmits the request and handles any reply, the session already holds the request and
        /// its listener. The default service timeout handler is armed for the session's default
        /// number of seconds when the send event is handled.
        /// </summary>
        private void SendLoginRequest(LoginParameters loginParameters, ILoginResultListener resultListener)
        {
            EpasSaleToPOIRequest sendMessage = LoginRequestCreator.CreateEpas(vimConfig, systemInformation, terminalInformation, loginParameters);
            SetServiceRequestInProgress(sendMessage, resultListener);
            string messageAsJson = messageConverter.ConvertRequestToJson(sendMessage);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(loginParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, EpasSession.DefaultTimeOutInSeconds,
                    timeoutListener, loginParameters.EcrId);
            SendMessage(messageAsJson, timeout);
        }

        /// <summary>
        /// An ECR that is already logged out gets an immediate success, without sending anything;
        /// that check runs outside the lock.
        /// </summary>
        public void Logout(LogoutParameters logoutParameters, ILogoutResultListener resultListener)
        {
            if (IsLoggedOut(logoutParameters.EcrId))
            {
                LogoutResponseHandler.NotifyLoggedOutSuccessful(logoutParameters, GetTerminalId(), resultListener);
                return;
            }
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToLogout(logoutParameters, resultListener))
                {
                    logger.Warn("TerminalId: {0}, EcrId: {1}, Not allowed to start logout request.", GetTerminalId(), logoutParameters.EcrId);
                    return;
                }
                SendLogoutRequest(logoutParameters, resultListener);
            }
        }

        /// <summary>
        /// Any open service or device dialogue makes the logout fail as Busy.
        /// </summary>
        private bool NotifyIfNotAllowedToLogout(LogoutParameters param, ILogoutResultListener resultListener)
        {
            if (IsDialogueInProgress(param.EcrId))
            {
                string details = null;
                LogoutResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.Busy, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same service-dialogue and default-timeout pattern as login.
        /// </summary>
        private void SendLogoutRequest(LogoutParameters logoutParameters, ILogoutResultListener resultListener)
        {
            EpasSaleToPOIRequest sendMessage = LogoutRequestCreator.CreateEpas(terminalInformation, logoutParameters);
            SetServiceRequestInProgress(sendMessage, resultListener);
            string messageAsJson = messageConverter.ConvertRequestToJson(sendMessage);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(logoutParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, EpasSession.DefaultTimeOutInSeconds,
                    timeoutListener, logoutParameters.EcrId);
            SendMessage(messageAsJson, timeout);
        }

        /// <summary>
        /// An unhandled transaction type throws NotSupportedException out of this method; the lock
        /// is released and no session state has been changed by then.
        /// </summary>
        public void StartTransaction(TransactionParameters transactionParameters, ITransactionResultListener resultListener)
        {
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToStartTransaction(transactionParameters, resultListener))
                {
                    logger.Warn("TerminalId: {0}, EcrId: {1}, Not allowed to start transaction request.", GetTerminalId(), transactionParameters.EcrId);
                    return;
                }
                SendTransactionRequest(transactionParameters, resultListener);
            }
        }

        /// <summary>
        /// LoggedOut is checked before NotAllowed, so a logged-out ECR with an open dialogue is
        /// reported as LoggedOut.
        /// </summary>
        private bool NotifyIfNotAllowedToStartTransaction(TransactionParameters param, ITransactionResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                EpasPaymentResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string details = null;
                EpasPaymentResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, details);
                return true;
            }
            return false;
        }

        private void SendTransactionRequest(TransactionParameters transactionParameters, ITransactionResultListener resultListener)
        {
            // The request is built first, so an unhandled type fails before any dialogue is
            // recorded.
            EpasSaleToPOIRequest sendMessage = CreateTransactionRequest(transactionParameters);
            SetServiceRequestInProgress(sendMessage, resultListener);
            string messageAsJson = messageConverter.ConvertRequestToJson(sendMessage);
            // Sent Abort after timeout
            ITimeoutListener timeoutListener = CreateAbortingServiceTimeoutHandler(transactionParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, EpasSession.DefaultTimeOutInSeconds,
                    timeoutListener, transactionParameters.EcrId);
            SendMessage(messageAsJson, timeout);
        }

        /// <summary>
        /// Purchase, refund, one-time reservation and reservation completion all go through the
        /// payment creator; only reversal has its own creator. Any other type is logged and
        /// rejected with NotSupportedException.
        /// </summary>
        private EpasSaleToPOIRequest CreateTransactionRequest(TransactionParameters transactionParameters)
        {
            EpasSaleToPOIRequest transactionRequest;
            switch (transactionParameters.TransactionType)
            {
                case TransactionType.Purchase:
                case TransactionType.Refund:
                case TransactionType.OneTimeReservation:
                case TransactionType.ReservationCompletion:
                    transactionRequest = PaymentRequestCreator.CreateEpas(terminalInformation, transactionParameters);
                    break;
                case TransactionType.Reversal:
                    transactionRequest = ReversalRequestCreator.CreateEpas(terminalInformation, transactionParameters);
                    break;
                default:
                    var msg = "Unhandled transaction type: " + transactionParameters.TransactionType.ToString();
                    logger.Error(msg);
                    throw new NotSupportedException(msg);
            }
            return transactionRequest;
        }

        /// <summary>
        /// Same flow as transactions, but refusals are not logged here, only reported to the
        /// listener.
        /// </summary>
        public void StartAdmin(AdminParameters adminParameters, IAdminResultListener resultListener)
        {
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToStartAdmin(adminParameters, resultListener))
                {
                    return;
                }
                SendAdminRequest(adminParameters, resultListener);
            }
        }

        /// <summary>
        /// LoggedOut first, then NotAllowed for any open dialogue.
        /// </summary>
        private bool NotifyIfNotAllowedToStartAdmin(AdminParameters param, IAdminResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                AdminResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string details = null;
                AdminResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Admin uses the default service timeout handler, not the aborting one.
        /// </summary>
        private void SendAdminRequest(AdminParameters adminParameters, IAdminResultListener resultListener)
        {
            EpasSaleToPOIRequest requestMessage = AdminRequestCreator.CreateEpas(terminalInformation, adminParameters);
            SetServiceRequestInProgress(requestMessage, resultListener);
            string messageAsJson = messageConverter.ConvertRequestToJson(requestMessage);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(adminParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, EpasSession.DefaultTimeOutInSeconds,
                    timeoutListener, adminParameters.EcrId);
            SendMessage(messageAsJson, timeout);
        }

        /// <summary>
        /// Same guarded pattern as admin: check under the lock, then record the service dialogue
        /// and queue the send.
        /// </summary>
        public void StartReconciliation(ReconciliationParameters reconciliationParameters, IReconciliationResultListener resultListener)
        {
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToStartReconciliation(reconciliationParameters, resultListener))
                {
                    return;
                }
                SendReconciliationRequest(reconciliationParameters, resultListener);
            }
        }

        /// <summary>
        /// LoggedOut is checked before NotAllowed.
        /// </summary>
        private bool NotifyIfNotAllowedToStartReconciliation(ReconciliationParameters param, IReconciliationResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                ReconciliationResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string details = null;
                ReconciliationResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The reconciliation dialogue is guarded by the default service timeout handler.
        /// </summary>
        private void SendReconciliationRequest(ReconciliationParameters reconciliationParameters, IReconciliationResultListener resultListener)
        {
            EpasSaleToPOIRequest sendMessage = ReconciliationRequestCreator.CreateEpas(terminalInformation, reconciliationParameters);
            SetServiceRequestInProgress(sendMessage, resultListener);
            string messageAsJson = messageConverter.ConvertRequestToJson(sendMessage);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(reconciliationParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, EpasSession.DefaultTimeOutInSeconds,
                    timeoutListener, reconciliationParameters.EcrId);
            SendMessage(messageAsJson, timeout);
        }

        /// <summary>
        /// Unlike the other service requests, a status query is not refused while another dialogue
        /// is open for the same ECR; only a logged-out ECR is refused.
        /// </summary>
        public void TransactionStatus(TransactionStatusParameters transactionStatusParameters, ITransactionStatusResultListener resultListener)
        {
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToStartTransactionStatus(transactionStatusParameters, resultListener))
                {
                    return;
                }
                SendTransactionStatusRequest(transactionStatusParameters, resultListener);
            }
        }

        /// <summary>
        /// The only refusal reason is LoggedOut.
        /// </summary>
        private bool NotifyIfNotAllowedToStartTransactionStatus(TransactionStatusParameters param, ITransactionStatusResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                EpasTransactionStatusResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Records a service dialogue like the other requests, with the default service timeout
        /// handler.
        /// </summary>
        private void SendTransactionStatusRequest(TransactionStatusParameters transactionStatusParameters, ITransactionStatusResultListener resultListener)
        {
            EpasSaleToPOIRequest sendMessage = TransactionStatusRequestCreator.CreateEpas(terminalInformation, transactionStatusParameters);
            SetServiceRequestInProgress(sendMessage, resultListener);
            string messageAsJson = messageConverter.ConvertRequestToJson(sendMessage);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(transactionStatusParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, EpasSession.DefaultTimeOutInSeconds,
                    timeoutListener, transactionStatusParameters.EcrId);
            SendMessage(messageAsJson, timeout);
        }

        /// <summary>
        /// Nothing is reported back to the caller: a logged-out ECR or an ECR with no open dialogue
        /// only produces a warning in the log. The logged-out check runs outside the lock, the
        /// dialogue check inside it.
        /// </summary>
        public void Abort(AbortParameters abortParameters)
        {
            String ecrId = abortParameters.EcrId;
            if (IsLoggedOut(ecrId))
            {
                logger.Warn("EcrId: {0}, Abort discarded, logged out!", ecrId);
                return;
            }
            lock (syncLock)
            {
                if (!IsDialogueInProgress(ecrId))
                {
                    logger.Warn("EcrId: {0}, Abort discarded, no dialogue in progress!", ecrId);
                    return;
                }
                SendAbortRequest(abortParameters);
            }
        }

        /// <summary>
        /// The abort carries the header of the request it cancels and is queued with no timeout, so
        /// no timer is started and no dialogue is recorded for it.
        /// </summary>
        private void SendAbortRequest(AbortParameters abortParameters)
        {
            MessageHeader requestHeader = GetMessageHeaderOfRequestInProgress(abortParameters.EcrId);
            EpasSaleToPOIRequest sendMessage = AbortRequestCreator.CreateEpas(terminalInformation, abortParameters, requestHeader);
            string messageAsJson = messageConverter.ConvertRequestToJson(sendMessage);
            SendMessage(messageAsJson, null);
        }

        /// <summary>
        /// When both a service and a device dialogue are open, the service request's header wins;
        /// with neither open the result is null.
        /// </summary>
        private MessageHeader GetMessageHeaderOfRequestInProgress(string ecrId)
        {
            if (IsServiceDialogueInProgress(ecrId))
            {
                return sessionMap.GetSession(ecrId).ServiceRequest.MessageHeader;
            }
            else if (IsDeviceDialogueInProgress(ecrId))
            {
                return sessionMap.GetSession(ecrId).DeviceRequest.MessageHeader;
            }
            return null;
        }

        /// <summary>
        /// Only barcode input is sent. A barcode request on a terminal without the barcode
        /// capability fails as UnavailableService; any other input type is logged and dropped
        /// without notifying the listener.
        /// </summary>
        public void StartInput(InputParameters inputParameters, IInputResultListener resultListener)
        {
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToStartInput(inputParameters, resultListener))
                {
                    return;
                }
                if (inputParameters.InputType == InputType.Barcode)
                {
                    if (!DoesTerminalSupportBarcodeScan())
                    {
                        string details = null;
                        InputResponseHandler.NotifyFailureResult(inputParameters, GetTerminalId(), resultListener, FailureErrorType.UnavailableService, details);
                        return;
                    }
                    SendBarcodeScanRequest(inputParameters, resultListener);
                }
                else
                {
                    logger.Warn("TerminalId: {0}, EcrId: {1}, Start Input of type {2} is called, but not supported.",
                        GetTerminalId(), inputParameters.EcrId, inputParameters.InputType);
                    return;
                }
            }
        }

        /// <summary>
        /// LoggedOut first, then Busy for any open dialogue; the capability check happens later in
        /// StartInput.
        /// </summary>
        private bool NotifyIfNotAllowedToStartInput(InputParameters param, IInputResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                InputResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string details = null;
                InputResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.Busy, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the barcode-scan capability from the internal terminal information.
        /// </summary>
        private bool DoesTerminalSupportBarcodeScan()
        {
            return internalTerminalInformation.IsCapabilitySupported(TerminalCapabilitiesType.BarcodeScan);
        }

        /// <summary>
        /// Input is tracked as a device dialogue with the device timeout handler and a Device timer,
        /// which the input response stops.
        /// </summary>
        private void SendBarcodeScanRequest(InputParameters inputParameters, IInputResultListener resultListener)
        {
            EpasSaleToPOIRequest sendMessage = InputRequestCreator.CreateBarcodeScanRequestEpas(terminalInformation, inputParameters);
            SetDeviceRequestInProgress(sendMessage, resultListener);
            string messageAsJson = messageConverter.ConvertRequestToJson(sendMessage);
            ITimeoutListener timeoutListener = CreateDefaultDeviceTimeoutHandler(inputParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Device, EpasSession.DefaultTimeOutInSeconds, timeoutListener, inputParameters.EcrId);
            SendMessage(messageAsJson, timeout);
        }

        /// <summary>
        /// The checks run under the lock; the dialogue itself is handed to a print dialogue
        /// handler.
        /// </summary>
        public void StartTerminalPrint(PrintParameters printParameters, IPrintResultListener resultListener)
        {
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToStartPrint(printParameters, resultListener))
                {
                    return;
                }
                HandlePrintDialogue(printParameters, resultListener);
            }
        }

        /// <summary>
        /// Order of refusals: LoggedOut, Busy, then UnavailableService when the terminal lacks
        /// document printing.
        /// </summary>
        private bool NotifyIfNotAllowedToStartPrint(PrintParameters param, IPrintResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                PrintResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string details = null;
                PrintResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.Busy, details);
                return true;
            }
            if (!DoesTerminalSupportPrinting())
            {
                string details = null;
                PrintResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.UnavailableService, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Printing is allowed only when the PrinterDocument capability is reported.
        /// </summary>
        private bool DoesTerminalSupportPrinting()
        {
            return internalTerminalInformation.IsCapabilitySupported(TerminalCapabilitiesType.PrinterDocument);
        }

        /// <summary>
        /// Recording the dialogue and sending are left to the print dialogue handler, which
        /// receives the ECR's session, the converter and this instance as its sender; this method
        /// only creates and starts it.
        /// </summary>
        private void HandlePrintDialogue(PrintParameters printParameters, IPrintResultListener resultListener)
        {
            EpasPrintDialogueHandler printDialogueHandler = new EpasPrintDialogueHandler(printParameters, terminalInformation, sessionMap.GetSession(printParameters.EcrId), messageConverter, this, resultListener);
            printDialogueHandler.StartHandling();
        }

        /// <summary>
        /// Card information is requested as a card acquisition service dialogue.
        /// </summary>
        public void GetCardInfo(CardInfoParameters cardInfoParameters, ICardInfoResultListener resultListener)
        {
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToStartGetCardInfo(cardInfoParameters, resultListener))
                {
                    return;
                }
                SendCardAcquisitionRequest(cardInfoParameters, resultListener);
            }
        }

        /// <summary>
        /// LoggedOut first, then NotAllowed for any open dialogue.
        /// </summary>
        private bool NotifyIfNotAllowedToStartGetCardInfo(CardInfoParameters param, ICardInfoResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                CardAcquisitionResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string details = null;
                CardAcquisitionResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like transactions, card acquisition is guarded by the aborting service timeout handler
        /// rather than the default one.
        /// </summary>
        private void SendCardAcquisitionRequest(CardInfoParameters cardInfoParameters, ICardInfoResultListener resultListener)
        {
            EpasSaleToPOIRequest sendMessage = CardAcquisitionRequestCreator.CreateEpas(terminalInformation, cardInfoParameters);
            SetServiceRequestInProgress(sendMessage, resultListener);
            string messageAsJson = messageConverter.ConvertRequestToJson(sendMessage);
            // Sent Abort after timeout
            ITimeoutListener timeoutListener = CreateAbortingServiceTimeoutHandler(cardInfoParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, EpasSession.DefaultTimeOutInSeconds,
                    timeoutListener, cardInfoParameters.EcrId);
            SendMessage(messageAsJson, timeout);
        }

        /// <summary>
        /// A context reset is carried out as an enable-service request, with the matching response
        /// handler used for refusals.
        /// </summary>
        public void ResetContext(ResetContextParameters resetContextParameters, IResetContextResultListener resultListener)
        {
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToStartResetContext(resetContextParameters, resultListener))
                {
                    return;
                }
                SendResetContextRequest(resetContextParameters, resultListener);
            }
        }

        /// <summary>
        /// LoggedOut first, then NotAllowed for any open dialogue.
        /// </summary>
        private bool NotifyIfNotAllowedToStartResetContext(ResetContextParameters param, IResetContextResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                EnableServiceResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string details = null;
                EnableServiceResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The enable-service request is tracked as a service dialogue with the default timeout
        /// handler.
        /// </summary>
        private void SendResetContextRequest(ResetContextParameters resetContextParameters, IResetContextResultListener resultListener)
        {
            EpasSaleToPOIRequest requestMessage = EnableServiceRequestCreator.CreateEpas(terminalInformation, resetContextParameters);
            SetServiceRequestInProgress(requestMessage, resultListener);
            string messageAsJson = messageConverter.ConvertRequestToJson(requestMessage);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(resetContextParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, EpasSession.DefaultTimeOutInSeconds,
                    timeoutListener, resetContextParameters.EcrId);
            SendMessage(messageAsJson, timeout);
        }

        /// <summary>
        /// Same guarded pattern: refusal checks and send happen together under the lock.
        /// </summary>
        public void StartBalanceInquiry(BalanceInquiryParameters balanceInquiryParameters, IBalanceInquiryResultListener resultListener)
        {
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToStartBalanceInquiry(balanceInquiryParameters, resultListener))
                {
                    return;
                }
                SendBalanceInquiryRequest(balanceInquiryParameters, resultListener);
            }
        }

        /// <summary>
        /// LoggedOut first, then NotAllowed for any open dialogue.
        /// </summary>
        private bool NotifyIfNotAllowedToStartBalanceInquiry(BalanceInquiryParameters param, IBalanceInquiryResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                BalanceInquiryResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string details = null;
                BalanceInquiryResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Balance inquiry is tracked as a service dialogue with the default timeout handler.
        /// </summary>
        private void SendBalanceInquiryRequest(BalanceInquiryParameters balanceInquiryParameters, IBalanceInquiryResultListener resultListener)
        {
            EpasSaleToPOIRequest requestMessage = BalanceInquiryRequestCreator.CreateEpas(terminalInformation, balanceInquiryParameters);
            SetServiceRequestInProgress(requestMessage, resultListener);
            string messageAsJson = messageConverter.ConvertRequestToJson(requestMessage);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(balanceInquiryParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, EpasSession.DefaultTimeOutInSeconds,
                    timeoutListener, balanceInquiryParameters.EcrId);
            SendMessage(messageAsJson, timeout);
        }

        /// <summary>
        /// Same guarded pattern as the other service requests.
        /// </summary>
        public void StartAccountSelection(AccountSelectionParameters accountSelectionParameters, IAccountSelectionResultListener resultListener)
        {
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToStartAccountSelection(accountSelectionParameters, resultListener))
                {
                    return;
                }
                SendAccountSelectionRequest(accountSelectionParameters, resultListener);
            }
        }

        /// <summary>
        /// LoggedOut first, then NotAllowed for any open dialogue.
        /// </summary>
        private bool NotifyIfNotAllowedToStartAccountSelection(AccountSelectionParameters param, IAccountSelectionResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                AccountSelectionResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string details = null;
                AccountSelectionResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Account selection is tracked as a service dialogue with the default timeout handler.
        /// </summary>
        private void SendAccountSelectionRequest(AccountSelectionParameters accountSelectionParameters, IAccountSelectionResultListener resultListener)
        {
            EpasSaleToPOIRequest requestMessage = AccountSelectionRequestCreator.CreateEpas(terminalInformation, accountSelectionParameters);
            SetServiceRequestInProgress(requestMessage, resultListener);
            string messageAsJson = messageConverter.ConvertRequestToJson(requestMessage);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(accountSelectionParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, EpasSession.DefaultTimeOutInSeconds,
                    timeoutListener, accountSelectionParameters.EcrId);
            SendMessage(messageAsJson, timeout);
        }

        /// <summary>
        /// Same guarded pattern as the other service requests.
        /// </summary>
        public void StartAccountOperationSelection(AccountOperationSelectionParameters accountOperationSelectionParameters, IAccountOperationSelectionResultListener resultListener)
        {
            lock (syncLock)
            {
                if (NotifyIfNotAllowedToStartAccountOperationSelection(accountOperationSelectionParameters, resultListener))
                {
                    return;
                }
                SendAccountOperationSelectionRequest(accountOperationSelectionParameters, resultListener);
            }
        }

        /// <summary>
        /// LoggedOut first, then NotAllowed for any open dialogue.
        /// </summary>
        private bool NotifyIfNotAllowedToStartAccountOperationSelection(AccountOperationSelectionParameters param, IAccountOperationSelectionResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                EpasAccountOperationSelectionResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string details = null;
                EpasAccountOperationSelectionResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Account operation selection is tracked as a service dialogue with the default timeout
        /// handler.
        /// </summary>
        private void SendAccountOperationSelectionRequest(AccountOperationSelectionParameters accountOperationSelectionParameters, IAccountOperationSelectionResultListener resultListener)
        {
            EpasSaleToPOIRequest requestMessage = AccountOperationSelectionRequestCreator.CreateEpas(terminalInformation, accountOperationSelectionParameters);
            SetServiceRequestInProgress(requestMessage, resultListener);
            string messageAsJson = messageConverter.ConvertRequestToJson(requestMessage);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(accountOperationSelectionParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, EpasSession.DefaultTimeOutInSeconds,
                    timeoutListener, accountOperationSelectionParameters.EcrId);
            SendMessage(messageAsJson, timeout);
        }

        /// <summary>
        /// Unlike a closed connection, a failed connect is handled directly on the calling
        /// transport thread rather than queued: timers stop, every session is cleared and a
        /// ConnectFailed event goes to the API listener.
        /// </summary>
        public void OnConnectFailed()
        {
            StopAllTimers();
            sessionMap.Reset();
            NotifyConnectionChangedEvent(ConnectionChangedEventType.ConnectFailed);
        }

        /// <summary>
        /// Only the UTF-8 decoding happens on the transport thread; parsing and dispatch happen
        /// later on the event loop thread.
        /// </summary>
        public void OnDataReceived(TransportData data)
        {
            ProtocolEvent evnt = CreateReceiveEvent(data.Bytes);
            NotifyEvent(evnt);
        }

        /// <summary>
        /// The event carries the decoded text and no timeout.
        /// </summary>
        private ProtocolEvent CreateReceiveEvent(byte[] bytes)
        {
            string messageAsString = BytesUtil.ConvertUTF8BytesToString(bytes);
            return new ProtocolEvent(ProtocolEventType.Receive, messageAsString, null);
        }

        /// <summary>
        /// Queued rather than handled here, so events already ahead of it, such as received
        /// messages, are processed before the sessions are reset.
        /// </summary>
        public void OnConnectionClosed()
        {
            ProtocolEvent evnt = CreateConnectionClosedEvent();
            NotifyEvent(evnt);
        }

        private ProtocolEvent CreateConnectionClosedEvent()
        {
            return new ProtocolEvent(ProtocolEventType.ConnectionClosed, null, null);
        }

        /// <summary>
        /// Builds, logs, then delivers the event asynchronously; nothing waits for the listener.
        /// </summary>
        private void NotifyConnectionChangedEvent(ConnectionChangedEventType eventType)
        {
            ConnectionChangedEvent connectionChangedEvent = BuildConnectionChangedEvent(eventType);
            LogConnectionChangedEvent(connectionChangedEvent);
            NotifyConnectionChangedOnNewThread(apiListener, connectionChangedEvent);
        }

        /// <summary>
        /// The timestamp is local time at the moment the event is built.
        /// </summary>
        private ConnectionChangedEvent BuildConnectionChangedEvent(ConnectionChangedEventType eventType)
        {
            return new ConnectionChangedEvent.Builder()
                .Timestamp(DateTime.Now)
                .TerminalInformation(terminalInformation)
                .TerminalId(terminalInformation.TerminalId)
                .Type(eventType)
                .Build();
        }

        private void LogConnectionChangedEvent(ConnectionChangedEvent connectionChangedEvent)
        {
            logger.Warn("Terminal connection change: {0}", connectionChangedEvent);
        }

        /// <summary>
        /// A new thread per notification keeps listener code from blocking the event loop or the
        /// transport, but separate notifications may reach the listener in any order.
        /// </summary>
        private void NotifyConnectionChangedOnNewThread(IVimApiListener apiListener, ConnectionChangedEvent connectionChangedEvent)
        {
            if (apiListener == null)
            {
                logger.Error("Unable to notify ECR about connection change: {0}. No apiListener available",
                        connectionChangedEvent.Type);
                return;
            }
            new Thread(
                () =>
                {
                    apiListener.OnConnectionChangedEvent(connectionChangedEvent);
                }).Start();
        }

        /// <summary>
        /// Only the listener is told; timers keep running and the open dialogue stays recorded, so
        /// a pending request still ends through its timeout.
        /// </summary>
        public void OnSendFailed(TransportData data, String reason)
        {
            CommunicationErrorEvent communicationErrorEvent = BuildSendMessageFailedEvent(reason);
            LogCommunicationErrorEvent(communicationErrorEvent);
            NotifySendMessageFailedOnNewThread(apiListener, communicationErrorEvent);
        }

        /// <summary>
        /// The transport's reason text becomes the event details, with the type fixed to
        /// SendMessageToTerminalFailed.
        /// </summary>
        private CommunicationErrorEvent BuildSendMessageFailedEvent(string reason)
        {
            return new CommunicationErrorEvent.Builder()
                .TerminalId(terminalInformation.TerminalId)
                .Timestamp(DateTime.Now)
                .Details(reason)
                .Type(CommunicationErrorType.SendMessageToTerminalFailed)
                .Build();
        }

        private void LogCommunicationErrorEvent(CommunicationErrorEvent communicationErrorEvent)
        {
            logger.Error("Terminal communication error: {0}", communicationErrorEvent);
        }

        /// <summary>
        /// Delivered on its own thread, like connection changes; with no listener the details are
        /// only logged.
        /// </summary>
        private void NotifySendMessageFailedOnNewThread(IVimApiListener apiListener, CommunicationErrorEvent communicationErrorEvent)
        {
            if (apiListener == null)
            {
                logger.Error("Unable to notify ECR about failure to send message. No apiListener available: {0}",
                    communicationErrorEvent.Details);
                return;
            }
            new Thread(
                () =>
                {
                    apiListener.OnCommunicationErrorEvent(communicationErrorEvent);
                }).Start();
        }

        /// <summary>
        /// The handler is bound to the ECR's session and the caller's result listener.
        /// </summary>
        private ITimeoutListener CreateDefaultServiceTimeoutHandler(String ecrId, ITimeoutListener resultListener)
        {
            return new DefaultServiceTimeoutHandler(sessionMap.GetSession(ecrId), resultListener);
        }

        /// <summary>
        /// The device variant is used for barcode input.
        /// </summary>
        private ITimeoutListener CreateDefaultDeviceTimeoutHandler(String ecrId, ITimeoutListener resultListener)
        {
            return new DefaultDeviceTimeoutHandler(sessionMap.GetSession(ecrId), resultListener);
        }

        private ITimeoutListener CreateTransactionTimeoutHandler(String ecrId, ITransactionResultListener resultListener)
        {
            return new TransactionTimeoutHandler(sessionMap.GetSession(ecrId), resultListener);
        }

        /// <summary>
        /// Gets this instance as its sender together with the converter and terminal information,
        /// so on expiry it can build and queue a message for the ECR.
        /// </summary>
        private ITimeoutListener CreateAbortingServiceTimeoutHandler(String ecrId, ITimeoutListener resultListener)
        {
            return new EpasAbortingServiceTimeoutHandler(terminalInformation, ecrId, sessionMap.GetSession(ecrId), messageConverter, this, resultListener);
        }

        /// <summary>
        /// The session is looked up by the request header's SaleID, not by a parameter's EcrId, so
        /// the two must match for the EcrId-keyed in-progress checks to see this dialogue.
        /// </summary>
        private void SetServiceRequestInProgress(EpasSaleToPOIRequest request, IResultListener resultListener)
        {
            sessionMap.GetSession(request.MessageHeader.SaleID).StartServiceDialogue(request, resultListener);
        }

        /// <summary>
        /// Device dialogues are recorded separately from service dialogues in the same session.
        /// </summary>
        private void SetDeviceRequestInProgress(EpasSaleToPOIRequest request, IResultListener resultListener)
        {
            sessionMap.GetSession(request.MessageHeader.SaleID).StartDeviceDialogue(request, resultListener);
        }

        /// <summary>
        /// Reads the logged-out flag from the ECR's session.
        /// </summary>
        private bool IsLoggedOut(string ecrId)
        {
            return sessionMap.GetSession(ecrId).LoggedOut;
        }

        /// <summary>
        /// True when either kind of dialogue is open; most start methods refuse on this.
        /// </summary>
        private bool IsDialogueInProgress(string ecrId)
        {
            return IsServiceDialogueInProgress(ecrId) || IsDeviceDialogueInProgress(ecrId);
        }

        /// <summary>
        /// Asks the ECR's session whether a service dialogue is open.
        /// </summary>
        private bool IsServiceDialogueInProgress(string ecrId)
        {
            return sessionMap.GetSession(ecrId).IsServiceDialogueInProgress();
        }

        /// <summary>
        /// Asks the ECR's session whether a device dialogue is open.
        /// </summary>
        private bool IsDeviceDialogueInProgress(string ecrId)
        {
            return sessionMap.GetSession(ecrId).IsDeviceDialogueInProgress();
        }

        /// <summary>
        /// Returns null when there is no listener, which makes StartTimer skip the timer and the
        /// message go out untimed. It is public and static so other protocol code can build
        /// timeouts in the same way.
        /// </summary>
        public static ProtocolTimeout CreateProtocolTimeout(ProtocolMessageType messageType, int timeoutInSeconds, ITimeoutListener listener, string ecrId)
        {
            if (listener == null)
            {
                return null;
            }
            return new ProtocolTimeout(messageType, timeoutInSeconds, listener, ecrId);
        }

        /// <summary>
        /// Every log line and failure result uses this id from the terminal information.
        /// </summary>
        private string GetTerminalId()
        {
            return terminalInformation.TerminalId;
        }

        /// <summary>
        /// Responses to input requests raised by the terminal are sent without a timeout, since
        /// nothing further is expected for them.
        /// </summary>
        public void SendTextInputResponse(MessageHeader requestHeader, InputRequest inputRequest, string inputText)
        {
            EpasSaleToPOIResponse sendMessage = InputResponseCreator.CreateTextResponseEpas(requestHeader, inputRequest, inputText);
            string messageAsJson = messageConverter.ConvertResponseToJson(sendMessage);
            SendMessage(messageAsJson, null);
        }

        /// <summary>
        /// Same as the text response, carrying a captured signature instead.
        /// </summary>
        public void SendSignatureInputResponse(MessageHeader requestHeader, InputRequest inputRequest, Signature inputSignature)
        {
            EpasSaleToPOIResponse sendMessage = InputResponseCreator.CreateSignatureResponseEpas(requestHeader, inputRequest, inputSignature);
            string messageAsJson = messageConverter.ConvertResponseToJson(sendMessage);
            SendMessage(messageAsJson, null);
        }

        /// <summary>
        /// Same as the text response, carrying the confirmation choice.
        /// </summary>
        public void SendConfirmationInputResponse(MessageHeader requestHeader, InputRequest inputRequest, ConfirmType inputConfirmType)
        {
            EpasSaleToPOIResponse sendMessage = InputResponseCreator.CreateConfirmationResponseEpas(requestHeader, inputRequest, inputConfirmType);
            string messageAsJson = messageConverter.ConvertResponseToJson(sendMessage);
            SendMessage(messageAsJson, null);
        }

        /// <summary>
        /// Reports the input as failed with the Cancel error condition and the given additional
        /// text.
        /// </summary>
        public void SendCancelledInputResponse(MessageHeader requestHeader, InputRequest inputRequest, string additionalResponse)
        {
            EpasSaleToPOIResponse sendMessage = InputResponseCreator.CreateFailureResponseEpas(requestHeader, inputRequest, ErrorCondition.Cancel, additionalResponse);
            string messageAsJson = messageConverter.ConvertResponseToJson(sendMessage);
            SendMessage(messageAsJson, null);
        }

        /// <summary>
        /// Print results are sent back as responses without a timeout.
        /// </summary>
        public void SendPrintSuccessResponse(MessageHeader requestHeader, PrintRequest printRequest)
        {
            EpasSaleToPOIResponse sendMessage = PrintResponseCreator.CreateSuccessResponseEpas(requestHeader, printRequest);
            string messageAsJson = messageConverter.ConvertResponseToJson(sendMessage);
            SendMessage(messageAsJson, null);
        }

        /// <summary>
        /// Failure always uses the DeviceOut error condition with a fixed explanation, whatever
        /// caused the print to fail.
        /// </summary>
        public void SendPrintFailureResponse(MessageHeader requestHeader, PrintRequest printRequest)
        {
            EpasSaleToPOIResponse sendMessage = PrintResponseCreator.CreateFailureResponseEpas(requestHeader, printRequest, ErrorCondition.DeviceOut, "Printer is temporary out of service: ECR software failed to complete print");
            string messageAsJson = messageConverter.ConvertResponseToJson(sendMessage);
            SendMessage(messageAsJson, null);
        }

        /// <summary>
        /// Public so dialogue and timeout handlers holding this instance as their sender can queue
        /// messages. The message only reaches the transport when the event loop handles it, and the
        /// loop discards anything queued before it starts.
        /// </summary>
        public void SendMessage(String message, ProtocolTimeout timeout)
        {
            ProtocolEvent evnt = CreateSendEvent(message, timeout);
            NotifyEvent(evnt);
        }

        private ProtocolEvent CreateSendEvent(String message, ProtocolTimeout timeout)
        {
            return new ProtocolEvent(ProtocolEventType.Send, message, timeout);
        }

        /// <summary>
        /// A timer is started only for a non-null timeout with a positive number of seconds and a
        /// listener. Example: a timeout of 0 seconds, or one with no listener, is silently ignored
        /// and the message is sent untimed.
        /// </summary>
        public void StartTimer(ProtocolTimeout timeout)
        {
            if (timeout == null || timeout.TimeoutInSeconds <= 0 || timeout.TimeoutListener == null)
            {
                return;
            }

            timer.StartTimer(timeout, OnTimeout);
        }

        /// <summary>
        /// Called on the timer's thread; the expiry is turned into a queued event so it is handled
        /// in order with sends and receives. A failed cast or enqueue is logged, not thrown back
        /// into the timer.
        /// </summary>
        internal void OnTimeout(object source)
        {
            try
            {
                ProtocolTimeout timeout = (ProtocolTimeout)source;
                ProtocolEvent ev = CreateTimeoutEvent(timeout);
                NotifyEvent(ev);
            }
            catch (Exception e)
            {
                logger.Error(e, "OnTimeout Exception: ");
            }
        }

        private ProtocolEvent CreateTimeoutEvent(ProtocolTimeout timeout)
        {
            return new ProtocolEvent(ProtocolEventType.Timeout, null, timeout);
        }

        /// <summary>
        /// Timers are addressed by message type, not by ECR.
        /// </summary>
        public void StopTimer(ProtocolMessageType type)
        {
            timer.StopTimer(type);
        }

        /// <summary>
        /// Used on handover, connect failure and connection closure before the sessions are reset.
        /// </summary>
        internal void StopAllTimers()
        {
            timer.StopAllTimers();
        }

        /// <summary>
        /// Restarts the timer of the given type with a new duration.
        /// </summary>
        public void ResetTimer(ProtocolMessageType type, int timeoutInSeconds)
        {
            timer.RestartTimer(type, timeoutInSeconds);
        }

        /// <summary>
        /// Delegates to the current transport.
        /// </summary>
        public void CloseTransportConnection()
        {
            transportHandler.CloseConnection();
        }

        public void StartTransportKeepAlive()
        {
            transportHandler.StartTransportKeepAlive();
        }

        public void StopTransportKeepAlive()
        {
            transportHandler.StopTransportKeepAlive();
        }

        /// <summary>
        /// keepRunning is set back to true so a thread started after an earlier Terminate loops
        /// again. The alive check means overlapping Initialise calls do not start a second
        /// consumer.
        /// </summary>
        private void StartProtocolHandlerThread()
        {
            if (thread != null && thread.IsAlive)
            {
                logger.Info("EpasProtocolHandler thread already executing");
                return;
            }

            keepRunning = true;
            thread = new Thread(RunThread);
            thread.Start();
        }

        /// <summary>
        /// The terminate request goes through the queue, so every event queued before it is handled
        /// first; this method does not wait for the thread to end.
        /// </summary>
        private void StopProtocolHandlerThread()
        {
            ProtocolEvent evnt = CreateTerminateEvent();
            NotifyEvent(evnt);
        }

        private ProtocolEvent CreateTerminateEvent()
        {
            return new ProtocolEvent(ProtocolEventType.Terminate, null, null);
        }

        /// <summary>
        /// Clearing the thread field after the loop lets the next Initialise start a new thread.
        /// </summary>
        private void RunThread()
        {
            logger.Info("Start EpasProtocolHandler");

            HandleEventLoop();
            thread = null;

            logger.Info("Exit EpasProtocolHandler");
        }

        /// <summary>
        /// Single consumer loop: every send, receive, timeout and connection-closed event is
        /// handled here in queue order, so session state changed by handlers is only touched from
        /// this thread. Events left from a previous run are drained first, so a restarted thread
        /// does not replay stale sends or timeouts. An exception from any handler is logged and the
        /// loop goes on with the next event.
        /// </summary>
        private void HandleEventLoop()
        {
            if (eventQueue.Count > 0)
            {
                logger.Warn("Clearing event queue on start. Events cleared: {0}", eventQueue.Count);
                ProtocolEvent old;
                // TryTake returns false once the queue is empty, ending the drain without
                // blocking.
                do { } while (eventQueue.TryTake(out old));
            }
            try
            {
                while (keepRunning)
                {
                    ProtocolEvent evnt = WaitForEvent();
                    try
                    {
                        HandleEvent(evnt);
                    } catch (Exception e)
                    {
                        logger.Error(e, "Exception while handling event");
                    }
                }
            } catch (Exception e)
            {
                logger.Error(e, "Exception in event loop");
            }
        }

        /// <summary>
        /// Null events are ignored. Adding to this unbounded collection does not block; any
        /// exception from Add is logged and the event is lost.
        /// </summary>
        internal void NotifyEvent(ProtocolEvent evnt)
        {
            if (evnt == null)
            {
                return;
            }
            try
            {
                eventQueue.Add(evnt);
            } catch (Exception e)
            {
                logger.Error(e, "Failed to put event in queue:");
            }
        }

        /// <summary>
        /// Blocks the loop thread until an event arrives.
        /// </summary>
        private ProtocolEvent WaitForEvent()
        {
            return eventQueue.Take();
        }

        /// <summary>
        /// Event types not listed here are logged and otherwise ignored.
        /// </summary>
        private void HandleEvent(ProtocolEvent evnt)
        {
            if (evnt == null)
            {
                return;
            }
            LogEvent(evnt);
            switch (evnt.Type)
            {
                case ProtocolEventType.Send:
                    {
                        HandleSendEvent(evnt);
                        break;
                    }
                case ProtocolEventType.Receive:
                    {
                        HandleReceiveEvent(evnt);
                        break;
                    }
                case ProtocolEventType.ConnectionClosed:
                    {
                        HandleConnectionClosedEvent();
                        break;
                    }
                case ProtocolEventType.Timeout:
                    {
                        HandleTimeoutEvent(evnt);
                        break;
                    }
                case ProtocolEventType.Terminate:
                    {
                        keepRunning = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// The load is logged in full at Info level, so each sent and received JSON message appears
        /// in the log.
        /// </summary>
        private void LogEvent(ProtocolEvent evnt)
        {
            logger.Info("TerminalId: {0}, Handle event: Type: {1}, Load: {2}", GetTerminalId(), evnt.Type, evnt.Load);
        }

        /// <summary>
        /// The timer is started before the data is handed over, so it covers the whole wait for a
        /// reply; if the transport then reports a send failure, the timer still runs.
        /// </summary>
        private void HandleSendEvent(ProtocolEvent evnt)
        {
            StartTimer(evnt.Timeout);
            byte[] bytesToSend = BytesUtil.ConvertStringToUTF8Bytes(evnt.Load);
            transportHandler.SendData(new TransportData(TransportDataType.ApplicationMessage, bytesToSend));
        }

        /// <summary>
        /// A new message handler is built for each message with the current API listener, so a
        /// listener set after earlier messages is used from the next one on.
        /// </summary>
        private void HandleReceiveEvent(ProtocolEvent evnt)
        {
            string receivedMessage = evnt.Load;
            if (receivedMessage == null)
            {
                logger.Error("TerminalId: {0}, Discarding received event with no load", GetTerminalId());
                return;
            }

            EpasMessageHandler handler = new EpasMessageHandler(messageConverter, this, sessionMap, internalTerminalInformation, apiListener);
            handler.Handle(receivedMessage);
        }

        /// <summary>
        /// Runs on the loop thread: timers stop, all sessions are cleared and a Closed event goes
        /// to the API listener.
        /// </summary>
        private void HandleConnectionClosedEvent()
        {
            StopAllTimers();
            sessionMap.Reset();
            NotifyConnectionChangedEvent(ConnectionChangedEventType.Closed);
        }

        /// <summary>
        /// The timer of that message type is stopped before the listener is told, and the listener
        /// runs on its own thread so a slow listener does not hold up the loop.
        /// </summary>
        private void HandleTimeoutEvent(ProtocolEvent evnt)
        {
            ProtocolTimeout timeout = evnt.Timeout;
            if (timeout == null)
            {
                logger.Error("TerminalId: {0}, Discarding empty Timeout event", GetTerminalId());
                return;
            }
            StopTimer(timeout.MessageType);
            TimeoutReason timeoutReason = BuildTimeoutReason(timeout.EcrId);
            LogTimeoutEvent(timeout, timeoutReason);
            NotifyTimeoutOnNewThread(timeout.TimeoutListener, timeoutReason);
        }

        /// <summary>
        /// The reason carries the ECR id stored in the timeout and the terminal id.
        /// </summary>
        private TimeoutReason BuildTimeoutReason(string ecrId)
        {
            return new TimeoutReason.Builder()
                .EcrId(ecrId)
                .TerminalId(GetTerminalId())
                .Build();
        }

        /// <summary>
        /// Logged as a warning with the type and configured seconds of the timeout that fired.
        /// </summary>
        private void LogTimeoutEvent(ProtocolTimeout timeout, TimeoutReason timeoutReason)
        {
            logger.Warn("TerminalId: {0}, EcrId: {1}, Timeout occurred! Type: {2}, Timeout in seconds: {3}, TimeoutReason: {4}",
                GetTerminalId(), timeout.EcrId, timeout.MessageType, timeout.TimeoutInSeconds, timeoutReason);
        }

        /// <summary>
        /// With no listener only a warning is logged; otherwise the listener runs on a new thread.
        /// </summary>
        private void NotifyTimeoutOnNewThread(ITimeoutListener listener, TimeoutReason timeoutReason)
        {
            if (listener == null)
            {
                logger.Warn("Unable to notify ECR about timeout. No TimeoutListener available: {0}",
                        timeoutReason);
                return;
            }
            new Thread(
                () =>
                {
                    listener.OnTimeout(timeoutReason);
                }).Start();
        }
    }
}
