/*
 * Connects the public terminal API to a GPA-protocol conversation with a payment terminal over a
 * transport. Most public request methods take one lock, check the per-ECR session (logged out,
 * dialogue already open), record the request as that session's open service dialogue, turn it into
 * JSON and queue a Send event, usually with a 60-second timeout. One protocol thread takes Send,
 * Receive, ConnectionClosed, Timeout and Terminate events from a blocking queue in arrival order,
 * so transport sends, incoming-message handling, session resets and timeout dispatch all happen on
 * that thread. Initialise must start that thread before any queued event is acted on, and
 * UnInitialise aborts open sale dialogues before queueing Terminate and closing the transport.
 */
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Configuration;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.Events;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Handlers;
using Ixdara.Vim.Internal.Protocol.Gpa.Handlers.Response;
using Ixdara.Vim.Internal.Protocol.Gpa.Json;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Handlers.Response;
using Ixdara.Vim.Internal.Protocol.Nexo.Handlers.Response;
using Ixdara.Vim.Internal.SystemInformationCollector;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.Util;
using TransactionType = Ixdara.Vim.Api.Common.TransactionType;

namespace Ixdara.Vim.Internal.Protocol.Gpa
{
    /// <summary>
    /// Serves three roles: entry point for API requests, sender that the print dialogue, aborting
    /// timeout and message handlers call back into (each receives `this`), and the listener the
    /// transport reports connection events and data to.
    /// </summary>
    internal class GpaProtocolHandler : IProtocolHandler, IProtocolSender, ITransportConnectionListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(GpaProtocolHandler).ToString());

        /// <summary>
        /// Built once with the configured debug flag and used for every outgoing request and
        /// response; the same instance is passed to the handlers created below.
        /// </summary>
        private readonly Json.GpaMessageEnvelopeConverter messageConverter;
        private readonly VimConfig vimConfig;
        private readonly SystemInformation systemInformation;

        /// <summary>
        /// Not readonly because HandoverTransport adopts the new transport here when none was set.
        /// </summary>
        private ITransportHandler transportHandler;
        /// <summary>
        /// Stays null until SetApiListener is called; each notification path checks for null and
        /// logs instead of calling.
        /// </summary>
        private IVimApiListener apiListener;
        /// <summary>
        /// Its TerminalId is read for every log line and event, and the request creators receive it
        /// for each outgoing message.
        /// </summary>
        private readonly TerminalInformation terminalInformation;

        /// <summary>
        /// Read by the event loop on the protocol thread; only a Terminate event sets it false, and
        /// StartProtocolHandlerThread sets it true again before a new thread starts.
        /// </summary>
        private bool keepRunning = true;
        /// <summary>
        /// RunThread sets this back to null when the loop ends, which lets a later Initialise start
        /// a fresh thread.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// Unbounded queue shared by every producer thread (API callers, transport callbacks, timer
        /// callbacks); the protocol thread is its only consumer.
        /// </summary>
        private readonly BlockingCollection<ProtocolEvent> eventQueue = new BlockingCollection<ProtocolEvent>();
        /// <summary>
        /// Timers are stopped and restarted by ProtocolMessageType alone, without an ECR id; see
        /// StopTimer and ResetTimer.
        /// </summary>
        private readonly ProtocolTimer timer = new ProtocolTimer();
        /// <summary>
        /// Per-ECR session state, looked up by ECR id. Dialogues are stored under the request
        /// header's SaleID while the gating checks look up the parameters' EcrId, so the two must
        /// name the same session for the busy checks to see a started dialogue.
        /// </summary>
        private readonly SessionMap<GpaSession> sessionMap = new SessionMap<GpaSession>(new GpaSessionFactory());
        /// <summary>
        /// Answers the connection-initiation type and capability queries used by the login and
        /// print gating, and is passed to every message handler.
        /// </summary>
        private readonly InternalTerminalInformation internalTerminalInformation = new InternalTerminalInformation();

        /// <summary>
        /// Held by the request methods across both the gating check and the start of the dialogue,
        /// so two callers for the same ECR cannot both pass the "no dialogue in progress" check.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// Registers itself as the transport's connection listener; from then on transport
        /// callbacks can queue events, but nothing in the queue is handled until Initialise starts
        /// the protocol thread.
        /// </summary>
        public GpaProtocolHandler(VimConfig vimConfig, SystemInformation systemInformation, ITransportHandler transportHandler, TerminalInformation terminalInformation)
        {
            this.vimConfig = vimConfig;
            this.systemInformation = systemInformation;
            this.transportHandler = transportHandler;
            this.terminalInformation = terminalInformation;
            this.messageConverter = new GpaMessageEnvelopeConverter(vimConfig.DebugMode);

            transportHandler.SetTransportConnectionListener(this);

            internalTerminalInformation.TerminalInformation = terminalInformation;
        }

        /// <summary>
        /// Stops every timer and clears all sessions first, so no timeout or open dialogue from the
        /// old transport can act after the switch. With a current transport the handover is
        /// delegated to it and this field keeps referring to that object; only when no transport
        /// was set is the new one stored directly.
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

        public void SetApiListener(IVimApiListener apiListener)
        {
            this.apiListener = apiListener;
        }

        /// <summary>
        /// Only starts the protocol thread; calling it again while that thread is alive just logs
        /// and returns.
        /// </summary>
        public void Initialise()
        {
            logger.Info("TerminalId: {0}, GPA protocol handler is initialising...", GetTerminalId());
            StartProtocolHandlerThread();
        }

        /// <summary>
        /// Order matters: aborts for open sale dialogues are queued and given a second to go out
        /// before Terminate is queued, and Terminate is handled after any events already in the
        /// queue. The connection is then closed and the transport uninitialised on the calling
        /// thread, without waiting for the protocol thread to stop.
        /// </summary>
        public void UnInitialise()
        {
            logger.Info("TerminalId: {0}, GPA protocol handler is uninitialising...", GetTerminalId());
            CancelOngoingSaleDialogueIfAny();
            StopProtocolHandlerThread();
            CloseTransportConnection();
            if (transportHandler != null)
            {
                transportHandler.UnInitialise();
            }
        }

        /// <summary>
        /// Sends one abort per ECR id the session map reports as having an ongoing sale, bypassing
        /// the lock and the logged-out and dialogue checks that the public Abort applies. The
        /// one-second pause happens once, and only when at least one abort was queued.
        /// </summary>
        private void CancelOngoingSaleDialogueIfAny()
        {
            // Cancel current transaction if any
            List<string> ongoingSaleRequests = sessionMap.GetOngoingSaleRequests();
            if (ongoingSaleRequests.Count > 0)
            {
                foreach (string ecrId in ongoingSaleRequests)
                {
                    // Each abort carries only the ECR id; SendAbortRequest adds the header of that
                    // ECR's request in progress.
                    AbortParameters abortParameters = new AbortParameters.Builder().EcrId(ecrId).Build();
                    SendAbortRequest(abortParameters);
                }

                SleepForOneSecond();
            }
        }

        /// <summary>
        /// A failure to sleep is logged and ignored, so shutdown continues without the pause.
        /// </summary>
        private void SleepForOneSecond()
        {
            // Give terminal time to process the Abort command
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
        /// If the gating check reports a failure, the listener has already been notified by it;
        /// otherwise the login dialogue is started under the same lock.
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
        /// Returns true after notifying the listener with a failure. The checks run in order: first
        /// whether a login may start for this ECR (NotAllowed), then, only for terminal-initiated
        /// connections, whether the transport is connected (TemporaryUnavailable).
        /// </summary>
        private bool NotifyIfNotAllowedToLogin(LoginParameters param, ILoginResultListener resultListener)
        {
            if (!IsAllowedToStartLoginRequest(param.EcrId))
            {
                string details = null;
                NexoLoginResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, details);
                return true;
            }
            if (IsTerminalInitiatedConnection() && !transportHandler.IsConnected())
            {
                string details = null;
                NexoLoginResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.TemporaryUnavailable, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Examples: with no dialogue open, login is allowed; with a login dialogue open on a
        /// terminal-initiated connection, a new login is allowed; with any other dialogue open, or
        /// a login open on a connection this side initiated, it is refused.
        /// </summary>
        private bool IsAllowedToStartLoginRequest(string ecrId)
        {
            return !IsDialogueInProgress(ecrId) || (IsLoginDialogueInProgress(ecrId) && IsTerminalInitiatedConnection());
        }

        /// <summary>
        /// True only when the ECR's open service dialogue is a Login request; used solely by the
        /// login gating check.
        /// </summary>
        private bool IsLoginDialogueInProgress(string ecrId)
        {
            // The request is read only when a service dialogue is in progress. If only a device
            // dialogue is open, ServiceRequest may not be set.
            return IsServiceDialogueInProgress(ecrId) && sessionMap.GetSession(ecrId).ServiceRequest.MessageHeader.MessageCategory == Epas.Json.TransportObjects.MessageCategory.Login;
        }

        private bool IsTerminalInitiatedConnection()
        {
            return internalTerminalInformation.GetConnectionInitiationType() == ConnectionInitiationType.TerminalInitiated;
        }

        /// <summary>
        /// Unlike the other request builders, login also gets the configuration and system
        /// information. The session is marked busy before the message is queued, so a response
        /// handled on the protocol thread already finds the dialogue; the 60-second timer only
        /// starts when the protocol thread actually sends.
        /// </summary>
        private void SendLoginRequest(LoginParameters loginParameters, ILoginResultListener resultListener)
        {
            GpaSaleToPOIRequest request = LoginRequestCreator.CreateGpa(vimConfig, systemInformation, terminalInformation, loginParameters);
            SetServiceRequestInProgress(request, resultListener);
            string message = messageConverter.ConvertRequestToJson(request);

            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(loginParameters.EcrId, resultListener);
            // The listener here is always a new object, so CreateProtocolTimeout never returns
            // null on this path.
            var timeout = CreateProtocolTimeout(ProtocolMessageType.Service, 60, timeoutListener, loginParameters.EcrId);
            SendMessage(message, timeout);
        }

        /// <summary>
        /// An ECR that is already logged out is reported as logged out successfully at once,
        /// without a message to the terminal. This check runs before the lock is taken; the busy
        /// check and the send run inside it.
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
        /// Only the busy check is needed here, because the logged-out case was answered before the
        /// lock was taken; a busy ECR gets Busy, not NotAllowed.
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

        private void SendLogoutRequest(LogoutParameters logoutParameters, ILogoutResultListener resultListener)
        {
            GpaSaleToPOIRequest request = LogoutRequestCreator.CreateGpa(terminalInformation, logoutParameters);
            SetServiceRequestInProgress(request, resultListener);
            string message = messageConverter.ConvertRequestToJson(request);

            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(logoutParameters.EcrId, resultListener);
            var timeout = CreateProtocolTimeout(ProtocolMessageType.Service, 60, timeoutListener, logoutParameters.EcrId);
            SendMessage(message, timeout);
        }

        /// <summary>
        /// Same gate-then-send pattern as login; a refused request is logged as a warning after the
        /// listener has been told.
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
        /// Checks in order: logged out gives LoggedOut, any open service or device dialogue gives
        /// NotAllowed.
        /// </summary>
        private bool NotifyIfNotAllowedToStartTransaction(TransactionParameters param, ITransactionResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                GpaPaymentResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string details = null;
                GpaPaymentResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the aborting timeout handler rather than the default one, as card acquisition does;
        /// the other service requests use the default handler.
        /// </summary>
        private void SendTransactionRequest(TransactionParameters transactionParameters, ITransactionResultListener resultListener)
        {
            GpaSaleToPOIRequest request = CreateTransactionRequest(transactionParameters);
            SetServiceRequestInProgress(request, resultListener);
            string message = messageConverter.ConvertRequestToJson(request);

            ITimeoutListener timeoutListener = CreateAbortingServiceTimeoutHandler(transactionParameters.EcrId, resultListener);
            var timeout = CreateProtocolTimeout(ProtocolMessageType.Service, 60, timeoutListener, transactionParameters.EcrId);
            SendMessage(message, timeout);
        }

        /// <summary>
        /// Purchase, Refund, OneTimeReservation and ReservationCompletion all go through the
        /// payment creator, which receives the full parameters including the type; only Reversal
        /// has its own creator. Any other type throws before the session is touched, so the
        /// exception reaches the StartTransaction caller and the listener is not notified.
        /// </summary>
        private GpaSaleToPOIRequest CreateTransactionRequest(TransactionParameters transactionParameters)
        {
            switch (transactionParameters.TransactionType)
            {
                case TransactionType.Purchase:
                    return PaymentRequestCreator.CreateGpa(terminalInformation, transactionParameters);
                case TransactionType.Refund:
                    return PaymentRequestCreator.CreateGpa(terminalInformation, transactionParameters);
                case TransactionType.Reversal:
                    return ReversalRequestCreator.CreateGpa(terminalInformation, transactionParameters);
                case TransactionType.OneTimeReservation:
                    return PaymentRequestCreator.CreateGpa(terminalInformation, transactionParameters);
                case TransactionType.ReservationCompletion:
                    return PaymentRequestCreator.CreateGpa(terminalInformation, transactionParameters);
                default:
                {
                    string error = "Unhandled transaction type: " + transactionParameters.TransactionType;
                    logger.Error(error);
                    throw new NotSupportedException(error);
                }
            }
        }

        /// <summary>
        /// Unlike login and transaction, a refused admin request is not logged here; the failure
        /// only reaches the listener.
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
        /// Same two checks as for transactions: LoggedOut first, then NotAllowed while any dialogue
        /// is open.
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
        /// Default timeout handler with 60 seconds, the same shape as logout and reconciliation.
        /// </summary>
        private void SendAdminRequest(AdminParameters adminParameters, IAdminResultListener resultListener)
        {
            GpaSaleToPOIRequest request = AdminRequestCreator.CreateGpa(terminalInformation, adminParameters);
            SetServiceRequestInProgress(request, resultListener);
            string message = messageConverter.ConvertRequestToJson(request);

            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(adminParameters.EcrId, resultListener);
            var timeout = CreateProtocolTimeout(ProtocolMessageType.Service, 60, timeoutListener, adminParameters.EcrId);
            SendMessage(message, timeout);
        }

        /// <summary>
        /// Gate-then-send under the lock; a refusal is reported only through the listener.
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
        /// LoggedOut takes precedence over NotAllowed when both apply.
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
        /// The session records the request and listener before the JSON is queued for sending.
        /// </summary>
        private void SendReconciliationRequest(ReconciliationParameters reconciliationParameters, IReconciliationResultListener resultListener)
        {
            GpaSaleToPOIRequest request = ReconciliationRequestCreator.CreateGpa(terminalInformation, reconciliationParameters);
            SetServiceRequestInProgress(request, resultListener);
            string message = messageConverter.ConvertRequestToJson(request);

            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(reconciliationParameters.EcrId, resultListener);
            var timeout = CreateProtocolTimeout(ProtocolMessageType.Service, 60, timeoutListener, reconciliationParameters.EcrId);
            SendMessage(message, timeout);
        }

        /// <summary>
        /// Gate-then-send under the lock, with only the logged-out check applied.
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
        /// Checks only the logged-out state, so a status request is not refused while another
        /// dialogue is open for the same ECR.
        /// </summary>
        private bool NotifyIfNotAllowedToStartTransactionStatus(TransactionStatusParameters param, ITransactionStatusResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string details = null;
                NexoTransactionStatusResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, details);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts a service dialogue on the session like the other requests, even when the gating
        /// allowed it alongside another open dialogue.
        /// </summary>
        private void SendTransactionStatusRequest(TransactionStatusParameters transactionStatusParameters, ITransactionStatusResultListener resultListener)
        {
            GpaSaleToPOIRequest request = TransactionStatusRequestCreator.CreateGpa(terminalInformation, transactionStatusParameters);
            SetServiceRequestInProgress(request, resultListener);
            string message = messageConverter.ConvertRequestToJson(request);

            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(transactionStatusParameters.EcrId, resultListener);
            var timeout = CreateProtocolTimeout(ProtocolMessageType.Service, 60, timeoutListener, transactionStatusParameters.EcrId);
            SendMessage(message, timeout);
        }

        /// <summary>
        /// Abort has no result listener: a logged-out ECR or one with no open dialogue only
        /// produces a warning in the log. The logged-out check runs before the lock, the dialogue
        /// check inside it.
        /// </summary>
        public void Abort(AbortParameters abortParameters)
        {
            string ecrId = abortParameters.EcrId;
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
        /// The abort refers to the header of the ECR's request in progress, which is null when
        /// neither a service nor a device dialogue is open. It is queued with no timeout, so no
        /// timer is started for it and the session is not changed here.
        /// </summary>
        private void SendAbortRequest(AbortParameters abortParameters)
        {
            MessageHeader messageHeader = GetMessageHeaderOfRequestInProgress(abortParameters.EcrId);
            GpaSaleToPOIRequest request = AbortRequestCreator.CreateGpa(terminalInformation, abortParameters, messageHeader);
            string message = messageConverter.ConvertRequestToJson(request);

            SendMessage(message, null);
        }

        /// <summary>
        /// When both dialogues are open, the service request's header wins.
        /// </summary>
        private MessageHeader GetMessageHeaderOfRequestInProgress(string ecrId)
        {
            if (IsServiceDialogueInProgress(ecrId))
            {
                return sessionMap.GetSession(ecrId).ServiceRequest.MessageHeader;
            }
            if (IsDeviceDialogueInProgress(ecrId))
            {
                return sessionMap.GetSession(ecrId).DeviceRequest.MessageHeader;
            }
            return null;
        }

        /// <summary>
        /// Input is not offered over this protocol: every call fails with UnavailableService
        /// without contacting the terminal.
        /// </summary>
        public void StartInput(InputParameters inputParameters, IInputResultListener resultListener)
        {
            lock (syncLock)
            {
                string details = null;
                InputResponseHandler.NotifyFailureResult(inputParameters, GetTerminalId(), resultListener, FailureErrorType.UnavailableService, details);
            }
        }

        /// <summary>
        /// When the gating passes, the whole print exchange is handed to a dialogue handler instead
        /// of the request-and-timeout pattern used by the other services.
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
        /// Checks in order: LoggedOut, Busy when any dialogue is open, then UnavailableService when
        /// the terminal's capabilities lack document printing.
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
        /// Decided from the capabilities held in the internal terminal information, not from the
        /// public terminal information object.
        /// </summary>
        private bool DoesTerminalSupportPrinting()
        {
            return internalTerminalInformation.IsCapabilitySupported(TerminalCapabilitiesType.PrinterDocument);
        }

        /// <summary>
        /// A new handler is created per print request and gets the ECR's session and this object as
        /// its sender; how the session is marked busy and what is sent is left to that handler.
        /// </summary>
        private void HandlePrintDialogue(PrintParameters printParameters, IPrintResultListener resultListener)
        {
            GpaPrintDialogueHandler printDialogueHandler = new GpaPrintDialogueHandler(
                    printParameters,
                    terminalInformation,
                    sessionMap.GetSession(printParameters.EcrId),
                    messageConverter,
                    this,
                    resultListener);
            printDialogueHandler.StartHandling();
        }

        /// <summary>
        /// Card information is obtained through a card acquisition request sent to the terminal.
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
        /// LoggedOut first, then NotAllowed while any dialogue is open.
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
        /// Uses the aborting timeout handler like transactions, with the same 60 seconds.
        /// </summary>
        private void SendCardAcquisitionRequest(CardInfoParameters cardInfoParameters, ICardInfoResultListener resultListener)
        {
            GpaSaleToPOIRequest request = CardAcquisitionRequestCreator.CreateGpa(terminalInformation, cardInfoParameters);
            SetServiceRequestInProgress(request, resultListener);
            string message = messageConverter.ConvertRequestToJson(request);

            ITimeoutListener timeoutListener = CreateAbortingServiceTimeoutHandler(cardInfoParameters.EcrId, resultListener);
            var timeout = CreateProtocolTimeout(ProtocolMessageType.Service, 60, timeoutListener, cardInfoParameters.EcrId);
            SendMessage(message, timeout);
        }

        /// <summary>
        /// Reset context is carried out as an enable-service request; its failures go through the
        /// enable-service response handler.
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
        /// Same LoggedOut and NotAllowed gating as the other service requests.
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
        /// Default 60-second service timeout with the reset-context listener as the target.
        /// </summary>
        private void SendResetContextRequest(ResetContextParameters resetContextParameters, IResetContextResultListener resultListener)
        {
            GpaSaleToPOIRequest request = EnableServiceRequestCreator.CreateGpa(terminalInformation, resetContextParameters);
            SetServiceRequestInProgress(request, resultListener);
            string message = messageConverter.ConvertRequestToJson(request);

            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(resetContextParameters.EcrId, resultListener);
            var timeout = CreateProtocolTimeout(ProtocolMessageType.Service, 60, timeoutListener, resetContextParameters.EcrId);
            SendMessage(message, timeout);
        }

        /// <summary>
        /// Gate-then-send under the lock; refusals only reach the listener.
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
        /// LoggedOut first, then NotAllowed while any dialogue is open.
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
        /// Default service timeout handler, 60 seconds, as for admin and reconciliation.
        /// </summary>
        private void SendBalanceInquiryRequest(BalanceInquiryParameters balanceInquiryParameters, IBalanceInquiryResultListener resultListener)
        {
            GpaSaleToPOIRequest request = BalanceInquiryRequestCreator.CreateGpa(terminalInformation, balanceInquiryParameters);
            SetServiceRequestInProgress(request, resultListener);
            string message = messageConverter.ConvertRequestToJson(request);

            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(balanceInquiryParameters.EcrId, resultListener);
            var timeout = CreateProtocolTimeout(ProtocolMessageType.Service, 60, timeoutListener, balanceInquiryParameters.EcrId);
            SendMessage(message, timeout);
        }

        /// <summary>
        /// Always fails with UnavailableService; nothing is sent to the terminal.
        /// </summary>
        public void StartAccountSelection(AccountSelectionParameters accountSelectionParameters, IAccountSelectionResultListener resultListener)
        {
            lock (syncLock)
            {
                string details = null;
                AccountSelectionResponseHandler.NotifyFailureResult(accountSelectionParameters, GetTerminalId(), resultListener, FailureErrorType.UnavailableService, details);
            }
        }

        /// <summary>
        /// Always fails with UnavailableService; nothing is sent to the terminal.
        /// </summary>
        public void StartAccountOperationSelection(AccountOperationSelectionParameters accountOperationSelectionParameters, IAccountOperationSelectionResultListener resultListener)
        {
            lock (syncLock)
            {
                string details = null;
                NexoAccountOperationSelectionResponseHandler.NotifyFailureResult(accountOperationSelectionParameters, GetTerminalId(), resultListener, FailureErrorType.UnavailableService, details);
            }
        }

        /// <summary>
        /// Runs on the transport's calling thread and is not queued: timers stop and sessions are
        /// cleared at once, then the ECR is told on a separate thread.
        /// </summary>
        public void OnConnectFailed()
        {
            StopAllTimers();
            sessionMap.Reset();
            NotifyConnectionChangedEvent(ConnectionChangedEventType.ConnectFailed);
        }

        /// <summary>
        /// Only converts the bytes from UTF-8 and queues them; parsing and handling happen later on
        /// the protocol thread, in order with sends and timeouts.
        /// </summary>
        public void OnDataReceived(TransportData data)
        {
            var evnt = CreateReceiveEvent(data.Bytes);
            NotifyEvent(evnt);
        }

        private ProtocolEvent CreateReceiveEvent(byte[] bytes)
        {
            string json = BytesUtil.ConvertUTF8BytesToString(bytes);
            return new ProtocolEvent(ProtocolEventType.Receive, json, null);
        }

        /// <summary>
        /// Queued rather than handled directly, so events already waiting (for example a received
        /// response) are processed before sessions are cleared.
        /// </summary>
        public void OnConnectionClosed()
        {
            ProtocolEvent protocolEvent = CreateConnectionClosedEvent();
            NotifyEvent(protocolEvent);
        }

        private ProtocolEvent CreateConnectionClosedEvent()
        {
            return new ProtocolEvent(ProtocolEventType.ConnectionClosed, null, null);
        }

        /// <summary>
        /// Shared by the connect-failed and closed paths; the event is built, logged as a warning
        /// and delivered on its own thread.
        /// </summary>
        private void NotifyConnectionChangedEvent(ConnectionChangedEventType eventType)
        {
            ConnectionChangedEvent connectionChangedEvent = BuildConnectionChangedEvent(eventType);
            LogConnectionChangedEvent(connectionChangedEvent);
            NotifyConnectionChangedOnNewThread(apiListener, connectionChangedEvent);
        }

        /// <summary>
        /// Timestamp is local time at the moment the event is built.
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
        /// The listener is captured as a parameter, so the call uses the listener current when the
        /// event was built. Each notification gets its own thread, so a slow listener cannot hold
        /// up the caller, and separate notifications are not ordered relative to each other.
        /// </summary>
        private void NotifyConnectionChangedOnNewThread(IVimApiListener apiListener, ConnectionChangedEvent connectionChangedEvent)
        {
            if (apiListener == null)
            {
                logger.Error("Unable to notify ECR about connection change: {0}. No apiListener available", connectionChangedEvent.Type);
                return;
            }
            new Thread(() =>
            {
                apiListener.OnConnectionChangedEvent(connectionChangedEvent);
            }).Start();
        }

        /// <summary>
        /// Handled directly on the transport's thread, not queued; sessions and timers are left as
        /// they are, and the failed data itself is not used.
        /// </summary>
        public void OnSendFailed(TransportData data, string reason)
        {
            CommunicationErrorEvent sendFailedEvent = BuildSendMessageFailedEvent(reason);
            LogCommunicationErrorEvent(sendFailedEvent);
            NotifySendMessageFailedOnNewThread(apiListener, sendFailedEvent);
        }

        /// <summary>
        /// The transport's failure reason becomes the event's details.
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
        /// Delivered on a new thread like connection changes; with no listener only an error is
        /// logged.
        /// </summary>
        private void NotifySendMessageFailedOnNewThread(IVimApiListener apiListener, CommunicationErrorEvent communicationErrorEvent)
        {
            if (apiListener == null)
            {
                logger.Error("Unable to notify ECR about failure to send message. No apiListener available: {0}", communicationErrorEvent.Details);
                return;
            }
            new Thread(() =>
            {
                apiListener.OnCommunicationErrorEvent(communicationErrorEvent);
            }).Start();
        }

        /// <summary>
        /// Builds a timeout target bound to the ECR's current session and the request's result
        /// listener.
        /// </summary>
        private ITimeoutListener CreateDefaultServiceTimeoutHandler(string ecrId, ITimeoutListener resultListener)
        {
            return new DefaultServiceTimeoutHandler(sessionMap.GetSession(ecrId), resultListener);
        }

        /// <summary>
        /// Device-dialogue counterpart of the default service timeout handler.
        /// </summary>
        private ITimeoutListener CreateDefaultDeviceTimeoutHandler(string ecrId, ITimeoutListener resultListener)
        {
            return new DefaultDeviceTimeoutHandler(sessionMap.GetSession(ecrId), resultListener);
        }

        /// <summary>
        /// Timeout target typed for transaction result listeners, bound to the ECR's session.
        /// </summary>
        private ITimeoutListener CreateTransactionTimeoutHandler(string ecrId, ITransactionResultListener resultListener)
        {
            return new TransactionTimeoutHandler(sessionMap.GetSession(ecrId), resultListener);
        }

        /// <summary>
        /// Besides the session and listener, this handler receives the converter, the terminal
        /// information and this sender, so it can build a GPA message and send it back through this
        /// class.
        /// </summary>
        private ITimeoutListener CreateAbortingServiceTimeoutHandler(string ecrId, ITimeoutListener resultListener)
        {
            return new GpaAbortingServiceTimeoutHandler(terminalInformation, ecrId, sessionMap.GetSession(ecrId), messageConverter, this, resultListener);
        }

        /// <summary>
        /// The session is chosen by the request header's SaleID, not by the caller's EcrId.
        /// </summary>
        private void SetServiceRequestInProgress(GpaSaleToPOIRequest request, IResultListener resultListener)
        {
            sessionMap.GetSession(request.MessageHeader.SaleID).StartServiceDialogue(request, resultListener);
        }

        /// <summary>
        /// Same keying by SaleID, but opens a device dialogue instead of a service dialogue.
        /// </summary>
        private void SetDeviceRequestInProgress(GpaSaleToPOIRequest request, IResultListener resultListener)
        {
            sessionMap.GetSession(request.MessageHeader.SaleID).StartDeviceDialogue(request, resultListener);
        }

        /// <summary>
        /// Every check reads the session for that ECR id from the map; logged-out state is kept per
        /// ECR.
        /// </summary>
        private bool IsLoggedOut(string ecrId)
        {
            return sessionMap.GetSession(ecrId).LoggedOut;
        }

        /// <summary>
        /// Either kind of dialogue counts as busy for the gating checks.
        /// </summary>
        private bool IsDialogueInProgress(string ecrId)
        {
            return IsServiceDialogueInProgress(ecrId) || IsDeviceDialogueInProgress(ecrId);
        }

        private bool IsServiceDialogueInProgress(string ecrId)
        {
            return sessionMap.GetSession(ecrId).IsServiceDialogueInProgress();
        }

        private bool IsDeviceDialogueInProgress(string ecrId)
        {
            return sessionMap.GetSession(ecrId).IsDeviceDialogueInProgress();
        }

        /// <summary>
        /// Public and static so other handlers can build timeouts too. A null listener yields a
        /// null timeout, which StartTimer then ignores, so no timer runs for that message.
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
        /// Read from the public terminal information for logs and failure notifications.
        /// </summary>
        private string GetTerminalId()
        {
            return terminalInformation.TerminalId;
        }

        /// <summary>
        /// Replies to a terminal input request reuse that request's header and are queued without a
        /// timeout, as are the other replies below.
        /// </summary>
        public void SendTextInputResponse(MessageHeader requestHeader, InputRequest inputRequest, string inputText)
        {
            GpaSaleToPOIResponse response = InputResponseCreator.CreateTextResponseGpa(requestHeader, inputRequest, inputText);
            string message = messageConverter.ConvertResponseToJson(response);
            SendMessage(message, null);
        }

        /// <summary>
        /// Same reply pattern, carrying the captured signature.
        /// </summary>
        public void SendSignatureInputResponse(MessageHeader requestHeader, InputRequest inputRequest, Api.Common.SignatureCapture.Signature inputSignature)
        {
            GpaSaleToPOIResponse response = InputResponseCreator.CreateSignatureResponseGpa(requestHeader, inputRequest, inputSignature);
            string message = messageConverter.ConvertResponseToJson(response);
            SendMessage(message, null);
        }

        /// <summary>
        /// Same reply pattern, carrying the confirmation choice.
        /// </summary>
        public void SendConfirmationInputResponse(MessageHeader requestHeader, InputRequest inputRequest, ConfirmType inputConfirmType)
        {
            GpaSaleToPOIResponse response = InputResponseCreator.CreateConfirmationResponseGpa(requestHeader, inputRequest, inputConfirmType);
            string message = messageConverter.ConvertResponseToJson(response);
            SendMessage(message, null);
        }

        public void SendCancelledInputResponse(MessageHeader requestHeader, InputRequest inputRequest, string additionalResponse)
        {
            // Reported to the terminal as a failure with ErrorCondition.Cancel and the caller's
            // additional text.
            GpaSaleToPOIResponse response = InputResponseCreator.CreateFailureResponseGpa(requestHeader, inputRequest, ErrorCondition.Cancel, additionalResponse);
            string message = messageConverter.ConvertResponseToJson(response);
            SendMessage(message, null);
        }

        /// <summary>
        /// Success reply to a terminal print request, queued without a timer.
        /// </summary>
        public void SendPrintSuccessResponse(MessageHeader requestHeader, PrintRequest printRequest)
        {
            GpaSaleToPOIResponse response = PrintResponseCreator.CreateSuccessResponseGpa(requestHeader, printRequest);
            string message = messageConverter.ConvertResponseToJson(response);
            SendMessage(message, null);
        }

        /// <summary>
        /// Always reports DeviceOut with the same fixed explanatory text, whatever caused the print
        /// to fail.
        /// </summary>
        public void SendPrintFailureResponse(MessageHeader requestHeader, PrintRequest printRequest)
        {
            GpaSaleToPOIResponse response = PrintResponseCreator.CreateFailureResponseGpa(requestHeader, printRequest, ErrorCondition.DeviceOut, "Printer is temporary out of service: ECR software failed to complete print");
            string message = messageConverter.ConvertResponseToJson(response);
            SendMessage(message, null);
        }

        /// <summary>
        /// Public entry used by this class and by the handlers it creates; it only queues the
        /// message, and the protocol thread later starts the timer and hands the bytes to the
        /// transport.
        /// </summary>
        public void SendMessage(string message, ProtocolTimeout timeout)
        {
            ProtocolEvent protocolEvent = CreateSendEvent(message, timeout);
            NotifyEvent(protocolEvent);
        }

        private ProtocolEvent CreateSendEvent(string message, ProtocolTimeout timeout)
        {
            return new ProtocolEvent(ProtocolEventType.Send, message, timeout);
        }

        /// <summary>
        /// Ignored when there is no timeout, a zero or negative duration, or no listener. For
        /// example, a 60-second Service timeout with a listener makes the timer call OnTimeout once
        /// it expires.
        /// </summary>
        public void StartTimer(ProtocolTimeout timeout)
        {
            if (timeout == null || timeout.TimeoutInSeconds <= 0 || timeout.TimeoutListener == null)
            {
                return;
            }
            timer.StartTimer(timeout, OnTimeout);
        }

        /* Background thread */
        internal void OnTimeout(object source)
        {
            // Runs on the timer's thread; it only wraps the timeout in an event and queues it, so
            // the actual handling happens on the protocol thread. A failed cast or queueing error
            // is logged and swallowed.
            try
            {
                var timeout = (ProtocolTimeout)source;
                ProtocolEvent evnt = CreateTimeoutEvent(timeout);
                NotifyEvent(evnt);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "OnTimeout Exception: ");
            }
        }

        private ProtocolEvent CreateTimeoutEvent(ProtocolTimeout timeout)
        {
            return new ProtocolEvent(ProtocolEventType.Timeout, null, timeout);
        }

        /// <summary>
        /// Only a message type is given, so the timer for that type is stopped whichever ECR
        /// started it.
        /// </summary>
        public void StopTimer(ProtocolMessageType type)
        {
            timer.StopTimer(type);
        }

        /// <summary>
        /// Used on handover, connect failure and connection close so no stale timeout fires
        /// afterwards.
        /// </summary>
        internal void StopAllTimers()
        {
            timer.StopAllTimers();
        }

        /// <summary>
        /// Restarts the timer for the given type with a new duration.
        /// </summary>
        public void ResetTimer(ProtocolMessageType type, int timeoutInSeconds)
        {
            timer.RestartTimer(type, timeoutInSeconds);
        }

        /// <summary>
        /// Called directly, not queued, so it can run while earlier events still wait in the queue.
        /// </summary>
        public void CloseTransportConnection()
        {
            transportHandler.CloseConnection();
        }

        /// <summary>
        /// Pass-through to the transport's keep-alive.
        /// </summary>
        public void StartTransportKeepAlive()
        {
            transportHandler.StartTransportKeepAlive();
        }
        /// <summary>
        /// Pass-through to the transport's keep-alive.
        /// </summary>
        public void StopTransportKeepAlive()
        {
            transportHandler.StopTransportKeepAlive();
        }

        /// <summary>
        /// Does nothing while a thread is still alive, so repeated Initialise calls do not start a
        /// second consumer. keepRunning is reset before the new thread starts, so a loop stopped by
        /// an earlier Terminate runs again.
        /// </summary>
        private void StartProtocolHandlerThread()
        {
            if (thread != null && thread.IsAlive)
            {
                logger.Info("GpaProtocolHandler thread already executing");
                return;
            }

            keepRunning = true;
            thread = new Thread(RunThread);
            thread.Start();
        }

        /// <summary>
        /// Queues Terminate instead of stopping the thread directly, so every event queued before
        /// it is handled first; the call does not wait for the thread to finish.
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

        /* Background thread */
        private void RunThread()
        {
            // The loop returns once a Terminate event has been handled or an exception escapes the
            // loop.
            logger.Info("Start GpaProtocolHandler");
            HandleEventLoop();
            // Clearing the field lets StartProtocolHandlerThread start a new thread later.
            thread = null;
            logger.Info("Exit GpaProtocolHandler");
        }

        /// <summary>
        /// Runs only on the protocol thread. Anything left in the queue from an earlier run is
        /// thrown away before the loop starts, so stale sends, receives or timeouts from an old
        /// connection are never acted on. An exception from any handler is logged and the loop
        /// goes on with the next event.
        /// </summary>
        private void HandleEventLoop()
        {
            if (eventQueue.Count > 0)
            {
                logger.Warn("Clearing event queue on start. Events cleared: {0}", eventQueue.Count);
                ProtocolEvent evnt;
                // TryTake returns false once the queue is empty, so this empty loop drains every
                // leftover event.
                do { } while (eventQueue.TryTake(out evnt));
            }

            try
            {
                // The flag is checked after each event, so a Terminate event ends the loop right
                // after it is handled; while the queue is empty, Take blocks the thread.
                while (keepRunning)
                {
                    ProtocolEvent evnt = WaitForEvent();
                    try
                    {
                        HandleEvent(evnt);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Exception while handling event");
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only when taking from the queue fails; the thread then ends like a
                // normal exit.
                logger.Error(ex, "Exception in event loop");
            }
        }

        /// <summary>
        /// A null event is dropped; if adding fails, the error is logged and the event is lost.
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
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to put event in queue:");
            }
        }

        private ProtocolEvent WaitForEvent()
        {
            return eventQueue.Take();
        }

        /// <summary>
        /// Event types not listed in the switch are logged and otherwise ignored.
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
                    HandleSendEvent(evnt);
                    break;
                case ProtocolEventType.Receive:
                    HandleReceiveEvent(evnt);
                    break;
                case ProtocolEventType.ConnectionClosed:
                    HandleConnectionClosedEvent();
                    break;
                case ProtocolEventType.Timeout:
                    HandleTimeoutEvent(evnt);
                    break;
                case ProtocolEventType.Terminate:
                    keepRunning = false;
                    break;
            }
        }

        /// <summary>
        /// Load is the full JSON text for Send and Receive events and null for the other types, so
        /// whole messages appear in this info log.
        /// </summary>
        private void LogEvent(ProtocolEvent evnt)
        {
            logger.Info("TerminalId: {0}, Handle event: Type: {1}, Load: {2}", GetTerminalId(), evnt.Type, evnt.Load);
        }

        /// <summary>
        /// The timer is started before the bytes go to the transport, so the timeout period counts
        /// from the moment of sending, not from when the request was queued.
        /// </summary>
        private void HandleSendEvent(ProtocolEvent evnt)
        {
            StartTimer(evnt.Timeout);
            byte[] message = BytesUtil.ConvertStringToUTF8Bytes(evnt.Load);
            transportHandler.SendData(new TransportData(TransportDataType.ApplicationMessage, message));
        }

        /// <summary>
        /// A fresh message handler is built for each received message with the current API
        /// listener, so a listener set after start-up is used for later messages.
        /// </summary>
        private void HandleReceiveEvent(ProtocolEvent evnt)
        {
            string json = evnt.Load;
            if (json == null)
            {
                logger.Error("TerminalId: {0}, Discarding received event with no load", GetTerminalId());
                return;
            }

            new GpaMessageHandler(messageConverter, this, sessionMap, internalTerminalInformation, apiListener).Handle(json);
        }

        /// <summary>
        /// Same reset as OnConnectFailed but on the protocol thread and reported as Closed; every
        /// ECR's session state is cleared, including logged-out flags kept in it.
        /// </summary>
        private void HandleConnectionClosedEvent()
        {
            StopAllTimers();
            sessionMap.Reset();
            NotifyConnectionChangedEvent(ConnectionChangedEventType.Closed);
        }

        /// <summary>
        /// The timer for the expired message type is stopped first, then the listener is told on
        /// its own thread so a slow listener does not block the event loop.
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
        /// Carries only the ECR id from the timeout and the terminal id.
        /// </summary>
        private TimeoutReason BuildTimeoutReason(string ecrId)
        {
            return new TimeoutReason.Builder()
                .EcrId(ecrId)
                .TerminalId(GetTerminalId())
                .Build();
        }

        /// <summary>
        /// Logged as a warning with the ECR id, message type, duration and built reason.
        /// </summary>
        private void LogTimeoutEvent(ProtocolTimeout timeout, TimeoutReason timeoutReason)
        {
            logger.Warn("TerminalId: {0}, EcrId: {1}, Timeout occurred! Type: {2}, Timeout in seconds: {3}, TimeoutReason: {4}", new object[] { GetTerminalId(), timeout.EcrId, timeout.MessageType, timeout.TimeoutInSeconds, timeoutReason });
        }

        /// <summary>
        /// With no listener the timeout is only logged; otherwise the call runs on a new thread, as
        /// connection notifications do.
        /// </summary>
        private void NotifyTimeoutOnNewThread(ITimeoutListener listener, TimeoutReason timeoutReason)
        {
            if (listener == null)
            {
                logger.Warn("Unable to notify ECR about timeout. No TimeoutListener available: {0}", timeoutReason);
                return;
            }
            new Thread(() =>
            {
                listener.OnTimeout(timeoutReason);
            }).Start();
        }
    }
}
