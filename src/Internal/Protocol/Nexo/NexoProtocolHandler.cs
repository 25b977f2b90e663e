/*
 * Runs the ECR side of a Nexo terminal link. Public API calls check per-ECR session state, build a
 * Nexo request, convert it to JSON and queue a Send event. Transport callbacks queue Receive and
 * ConnectionClosed events, and timer expiries queue Timeout events. A single handler thread,
 * started by Initialise, takes these events one at a time from a blocking queue, so sends, timer
 * starts, message handling and timeout handling follow queue order. API entry points hold syncLock
 * around their check-then-start steps, and connection, send-error and timeout notifications run on
 * new threads so a listener cannot stall the handler thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Configuration;
using Ixdara.Vim.Api.Events;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Handlers.Response;
using Ixdara.Vim.Internal.Protocol.Nexo;
using Ixdara.Vim.Internal.Protocol.Nexo.Handlers;
using Ixdara.Vim.Internal.Protocol.Nexo.Handlers.Response;
using Ixdara.Vim.Internal.Protocol.Nexo.Json;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.SystemInformationCollector;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.Util;
using TransactionType = Ixdara.Vim.Api.Common.TransactionType;

namespace Ixdara.Vim.Internal.Protocol.Nexo
{
    /// <summary>
    /// Plays three roles at once: the protocol API, the sender that dialogue helpers and the
    /// message handler are given as `this`, and the transport's connection listener. All three feed
    /// the same event queue and share the session map and timer.
    /// </summary>
    internal class NexoProtocolHandler : IProtocolHandler, IProtocolSender, ITransportConnectionListener
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(NexoProtocolHandler).ToString());

        // Thread
        private Thread thread;
        /// <summary>
        /// Cleared only when the handler thread processes a Terminate event.
        /// StartProtocolHandlerThread sets it again before creating a new thread, and the loop
        /// tests it after each event.
        /// </summary>
        private bool keepRunning = true;
        /// <summary>
        /// Unbounded FIFO queue that any thread may add to and only the handler thread takes from.
        /// Events added while no loop is running are discarded when the next loop starts.
        /// </summary>
        private readonly BlockingCollection<ProtocolEvent> eventQueue = new BlockingCollection<ProtocolEvent>();

        // Dependencies and helpers
        private readonly NexoMessageEnvelopeConverter messageConverter;
        private readonly VimConfig vimConfig;
        private readonly SystemInformation systemInformation;
        /// <summary>
        /// Not readonly because HandoverTransport adopts the new transport directly when no
        /// transport is set.
        /// </summary>
        private ITransportHandler transportHandler;
        /// <summary>
        /// Read when a notification is raised and passed to each NexoMessageHandler. While it is
        /// null, connection and send-error notifications are only logged.
        /// </summary>
        private IVimApiListener apiListener;
        /// <summary>
        /// Timers are started from ProtocolTimeout objects, but this class stops and restarts them
        /// by ProtocolMessageType (Service or Device), not by ECR id.
        /// </summary>
        private readonly ProtocolTimer timer = new ProtocolTimer();
        private readonly TerminalInformation terminalInformation;
        /// <summary>
        /// Per-ECR session state, looked up by ECR id: the logged-out flag and the running service
        /// and device dialogues. It is reset as a whole on connect failure, connection close and
        /// transport handover.
        /// </summary>
        private readonly SessionMap<NexoSession> sessionMap = new SessionMap<NexoSession>(new NexoSessionFactory());
        /// <summary>
        /// Supplies the connection initiation type used by the login checks and the terminal
        /// capabilities used by the barcode and print checks. It is also handed to every
        /// NexoMessageHandler.
        /// </summary>
        private readonly InternalTerminalInformation internalTerminalInformation = new InternalTerminalInformation();
        /// <summary>
        /// Makes each API entry point's busy check and the marking of the session as busy one
        /// atomic step. Without it, two calls for the same ECR could both pass the check and start
        /// dialogues.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// Registers this object as the transport's connection listener, so callbacks can arrive
        /// from construction on. Events they queue before Initialise are cleared when the loop
        /// starts, while OnConnectFailed and OnSendFailed act at once.
        /// </summary>
        public NexoProtocolHandler(VimConfig vimConfig,
                              SystemInformation systemInformation,
                              ITransportHandler transportHandler,
                              TerminalInformation terminalInformation)
        {
            this.vimConfig = vimConfig;
            this.systemInformation = systemInformation;
            this.transportHandler = transportHandler;
            this.terminalInformation = terminalInformation;

            // The debug-mode flag from the configuration goes to the single converter used for
            // every request and response JSON.
            this.messageConverter = new NexoMessageEnvelopeConverter(vimConfig.DebugMode);

            transportHandler.SetTransportConnectionListener(this);
            internalTerminalInformation.TerminalInformation = terminalInformation;
        }

        /// <summary>
        /// Stops every timer and resets every session first, so no dialogue or pending timeout from
        /// the old link survives. If a transport is already set, the new one is passed to it
        /// through Handover and this object keeps its current reference. Only when none is set does
        /// the new handler become the transport directly.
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

        #region API
        /// <summary>
        /// The listener is read each time a notification is raised. Notifications raised before
        /// this call find none and are only logged.
        /// </summary>
        public void SetApiListener(IVimApiListener apiListener)
        {
            this.apiListener = apiListener;
        }

        /// <summary>
        /// Starts the handler thread. Any events already waiting in the queue, such as sends
        /// requested before this call, are discarded when the loop starts, not processed.
        /// </summary>
        public void Initialise()
        {
            logger.Info("TerminalId: {0}, Nexo protocol handler is initialising...", GetTerminalId());
            StartProtocolHandlerThread();
        }

        /// <summary>
        /// The order matters. Aborts for ongoing sale dialogues are queued and given one second.
        /// Terminate is then queued behind them. Finally the transport is closed and uninitialised
        /// on the calling thread, without waiting for the handler thread to exit.
        /// </summary>
        public void UnInitialise()
        {
            logger.Info("TerminalId: {0}, Nexo protocol handler is uninitialising...", GetTerminalId());
            CancelOngoingSaleDialogueIfAny();
            StopProtocolHandlerThread();
            CloseTransportConnection();
            if (transportHandler != null)
            {
                transportHandler.UnInitialise();
            }
        }

        /// <summary>
        /// Queues an abort, with no timeout, for each ECR id the session map reports as having an
        /// ongoing sale request. This skips the logged-out and busy checks that Abort applies. When
        /// the list is empty it returns at once without sleeping.
        /// </summary>
        private void CancelOngoingSaleDialogueIfAny()
        {
            List<string> saleIds = sessionMap.GetOngoingSaleRequests();

            if (saleIds.Count > 0)
            {
                foreach (var saleId in saleIds)
                {
                    // Only the ECR id is set. SendAbortRequest adds the header of whichever
                    // dialogue is running for that ECR.
                    var abortParameters = new AbortParameters.Builder()
                        .EcrId(saleId)
                        .Build();

                    SendAbortRequest(abortParameters);
                }

                // Gives the handler thread time to take the queued Send events and hand them to
                // the transport before UnInitialise closes it on this thread.
                SleepForOneSecond();
            }
        }

        /// <summary>
        /// Blocks the calling thread for one second. Any exception, such as an interrupt, is logged
        /// and swallowed so shutdown carries on.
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
        /// Under syncLock, either reports a refusal to the listener or marks a login service
        /// dialogue and queues the request. The real result arrives later through the same
        /// listener.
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
        /// Returns true only after the listener has been notified. First, a blocking dialogue gives
        /// NotAllowed. Second, a terminal-initiated link whose transport is not connected gives
        /// TemporaryUnavailable. ECR-initiated links skip the connection check.
        /// </summary>
        private bool NotifyIfNotAllowedToLogin(LoginParameters param, ILoginResultListener resultListener)
        {
            if (!IsAllowedToStartLoginRequest(param.EcrId))
            {
                string additionalResponse = null;
                NexoLoginResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, additionalResponse);
                return true;
            }
            if (IsTerminalInitiatedConnection() && !transportHandler.IsConnected())
            {
                string additionalResponse = null;
                NexoLoginResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.TemporaryUnavailable, additionalResponse);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads: no dialogue in progress, or (a
        /// login dialogue in progress and terminal-initiated link). Example: with a login pending
        /// on a terminal-initiated link, a second login is allowed and sent. With the same login
        /// pending on an ECR-initiated link, or with a payment running, the login is refused.
        /// </summary>
        private bool IsAllowedToStartLoginRequest(string ecrId)
        {
            return !IsDialogueInProgress(ecrId) || IsLoginDialogueInProgress(ecrId) && IsTerminalInitiatedConnection();
        }

        /// <summary>
        /// Short-circuits, so the session's ServiceRequest header is only read while a service
        /// dialogue is in progress.
        /// </summary>
        private bool IsLoginDialogueInProgress(string ecrId)
        {
            return IsServiceDialogueInProgress(ecrId) && sessionMap.GetSession(ecrId).ServiceRequest.MessageHeader.MessageCategory == MessageCategory.Login;
        }

        private bool IsTerminalInitiatedConnection()
        {
            return internalTerminalInformation.GetConnectionInitiationType() == ConnectionInitiationType.TerminalInitiated;
        }

        /// <summary>
        /// The send pattern shared by the service requests. Build the Nexo request, mark it as the
        /// session's service dialogue, convert it to JSON, then queue it with a Service timeout.
        /// The session is marked before queueing, so a later call for the same ECR, which takes the
        /// same lock, sees it busy.
        /// </summary>
        private void SendLoginRequest(LoginParameters loginParameters, ILoginResultListener resultListener)
        {
            // Login is the only request built from the configuration and system information as
            // well as the terminal information.
            NexoSaleToPOIRequest request = LoginRequestCreator.CreateNexo(vimConfig, systemInformation, terminalInformation, loginParameters);
            // The session is found here by the request header's SaleID, while the checks use
            // EcrId. The two must be the same value for later busy checks to see this dialogue.
            SetServiceRequestInProgress(request, resultListener);
            string requestString = messageConverter.ConvertRequestToJson(request);
            // The default service timeout handler is bound to this ECR's session and to the
            // caller's listener.
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(loginParameters.EcrId, resultListener);
            // The length is NexoSession.DefaultTimeOutInSeconds. The timer starts on the handler
            // thread when the Send event is handled, not here.
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, NexoSession.DefaultTimeOutInSeconds, timeoutListener, loginParameters.EcrId);
            SendMessage(requestString, timeout);
        }

        /// <summary>
        /// An ECR already marked logged out is told at once that logout succeeded. This happens
        /// outside the lock and nothing is sent to the terminal.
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
        /// Only a running dialogue blocks logout, and it is reported as Busy. There is no
        /// connection check here, unlike login.
        /// </summary>
        private bool NotifyIfNotAllowedToLogout(LogoutParameters param, ILogoutResultListener resultListener)
        {
            if (IsDialogueInProgress(param.EcrId))
            {
                string additionalResponse = null;
                LogoutResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.Busy, additionalResponse);
                return true;
            }
            return false;
        }

        private void SendLogoutRequest(LogoutParameters logoutParameters, ILogoutResultListener resultListener)
        {
            // Unlike login, the logout request needs only the terminal information and the logout
            // parameters.
            NexoSaleToPOIRequest request = LogoutRequestCreator.CreateNexo(terminalInformation, logoutParameters);
            SetServiceRequestInProgress(request, resultListener);
            string requestString = messageConverter.ConvertRequestToJson(request);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(logoutParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, NexoSession.DefaultTimeOutInSeconds, timeoutListener, logoutParameters.EcrId);
            SendMessage(requestString, timeout);

        }

        /// <summary>
        /// If CreateTransactionRequest throws for an unhandled type, the exception leaves this
        /// method before the session is marked busy, and the listener is not called.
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
        /// Logged out is tested before busy, so a logged-out ECR gets LoggedOut even if a dialogue
        /// is also in progress.
        /// </summary>
        private bool NotifyIfNotAllowedToStartTransaction(TransactionParameters param, ITransactionResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string additionalResponse = null;
                NexoPaymentResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, additionalResponse);
                return true;
            }

            if (IsDialogueInProgress(param.EcrId))
            {
                string additionalResponse = null;
                NexoPaymentResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, additionalResponse);
                return true;
            }
            return false;
        }

        private void SendTransactionRequest(TransactionParameters transactionParameters, ITransactionResultListener resultListener)
        {
            // Throws NotSupportedException before SetServiceRequestInProgress for types outside
            // the mapping, leaving the session untouched.
            NexoSaleToPOIRequest request = CreateTransactionRequest(transactionParameters);
            SetServiceRequestInProgress(request, resultListener);
            string requestString = messageConverter.ConvertRequestToJson(request);
            // Transactions time out through NexoAbortingServiceTimeoutHandler rather than the
            // default handler. That handler is given this object and the converter, so it can send
            // through this handler.
            ITimeoutListener timeoutListener = CreateAbortingServiceTimeoutHandler(transactionParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, NexoSession.DefaultTimeOutInSeconds, timeoutListener, transactionParameters.EcrId);
            SendMessage(requestString, timeout);

        }

        /// <summary>
        /// Maps each transaction type to a creator. Purchase, Refund, OneTimeReservation and
        /// ReservationCompletion share the payment request, and Reversal has its own. Any other
        /// type is logged at Error and raises NotSupportedException.
        /// </summary>
        private NexoSaleToPOIRequest CreateTransactionRequest(TransactionParameters transactionParameters)
        {
            NexoSaleToPOIRequest request;
            switch (transactionParameters.TransactionType)
            {
                case TransactionType.Purchase:
                case TransactionType.Refund:
                case TransactionType.OneTimeReservation:
                case TransactionType.ReservationCompletion:
                    request = PaymentRequestCreator.CreateNexo(terminalInformation, transactionParameters);
                    break;
                case TransactionType.Reversal:
                    request = ReversalRequestCreator.CreateNexo(terminalInformation, transactionParameters);
                    break;
                default:
                    var ex = "Unhandled transaction type: " + transactionParameters.TransactionType;
                    logger.Error(ex);
                    throw new NotSupportedException(ex);
            }
            return request;
        }

        /// <summary>
        /// Refusals here reach the caller only through the listener. Unlike login, logout and
        /// transactions, no warning is logged.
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
        /// Same two checks as transactions, in the same order, reported through
        /// AdminResponseHandler.
        /// </summary>
        private bool NotifyIfNotAllowedToStartAdmin(AdminParameters param, IAdminResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string additionalResponse = null;
                AdminResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, additionalResponse);
                return true;
            }

            if (IsDialogueInProgress(param.EcrId))
            {
                string additionalResponse = null;
                AdminResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, additionalResponse);
                return true;
            }
            return false;
        }

        private void SendAdminRequest(AdminParameters adminParameters, IAdminResultListener resultListener)
        {
            // Follows the shared service send pattern with the default service timeout handler.
            NexoSaleToPOIRequest request = AdminRequestCreator.CreateNexo(terminalInformation, adminParameters);
            SetServiceRequestInProgress(request, resultListener);
            string requestString = messageConverter.ConvertRequestToJson(request);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(adminParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, NexoSession.DefaultTimeOutInSeconds, timeoutListener, adminParameters.EcrId);
            SendMessage(requestString, timeout);
        }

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
        /// Logged out gives LoggedOut and a running dialogue gives NotAllowed, both through
        /// ReconciliationResponseHandler.
        /// </summary>
        private bool NotifyIfNotAllowedToStartReconciliation(ReconciliationParameters param, IReconciliationResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string additionalResponse = null;
                ReconciliationResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, additionalResponse);
                return true;
            }

            if (IsDialogueInProgress(param.EcrId))
            {
                string additionalResponse = null;
                ReconciliationResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, additionalResponse);
                return true;
            }
            return false;
        }

        private void SendReconciliationRequest(ReconciliationParameters reconciliationParameters,
                                               IReconciliationResultListener resultListener)
        {
            // Follows the shared service send pattern with the default service timeout handler.
            NexoSaleToPOIRequest request = ReconciliationRequestCreator.CreateNexo(terminalInformation, reconciliationParameters);
            SetServiceRequestInProgress(request, resultListener);
            string requestString = messageConverter.ConvertRequestToJson(request);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(reconciliationParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, NexoSession.DefaultTimeOutInSeconds, timeoutListener, reconciliationParameters.EcrId);
            SendMessage(requestString, timeout);
        }

        public void TransactionStatus(TransactionStatusParameters transactionStatusParameters,
                                      ITransactionStatusResultListener resultListener)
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
        /// Only the logged-out state is checked. A status query is not refused while another
        /// dialogue is in progress.
        /// </summary>
        private bool NotifyIfNotAllowedToStartTransactionStatus(TransactionStatusParameters param,
                                                                ITransactionStatusResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string additionalResponse = null;
                NexoTransactionStatusResponseHandler.NotifyFailureResult(param,
                                                                         GetTerminalId(),
                                                                         resultListener,
                                                                         FailureErrorType.LoggedOut, additionalResponse);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The query still becomes the session's service dialogue, so other starts for this ECR are
        /// refused until it ends.
        /// </summary>
        private void SendTransactionStatusRequest(TransactionStatusParameters transactionStatusParameters,
                                                  ITransactionStatusResultListener resultListener)
        {
            NexoSaleToPOIRequest request =
                TransactionStatusRequestCreator.CreateNexo(terminalInformation, transactionStatusParameters);
            SetServiceRequestInProgress(request, resultListener);
            string requestString = messageConverter.ConvertRequestToJson(request);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(transactionStatusParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, NexoSession.DefaultTimeOutInSeconds, timeoutListener, transactionStatusParameters.EcrId);
            SendMessage(requestString, timeout);
        }

        /// <summary>
        /// Drops the abort with a warning when the ECR is logged out, which is checked outside the
        /// lock, or when no dialogue is running. In either case the caller gets no callback.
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
        /// The abort is correlated with the running request's header and queued with no timeout. No
        /// timer starts and the session's dialogue state is not changed here.
        /// </summary>
        private void SendAbortRequest(AbortParameters abortParameters)
        {
            MessageHeader correlatedMessageHeader = GetMessageHeaderOfRequestInProgress(abortParameters.EcrId);
            // The creator is named by its full namespace path.
            NexoSaleToPOIRequest request = Internal.Protocol.Creators.AbortRequestCreator.CreateNexo(terminalInformation, abortParameters, correlatedMessageHeader);
            string requestString = messageConverter.ConvertRequestToJson(request);
            SendMessage(requestString, null);
        }

        /// <summary>
        /// A service dialogue's header takes precedence over a device dialogue's. When neither is
        /// in progress it returns null, and that null is passed on to the abort creator.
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
        /// Only barcode input is handled. Other input types pass the checks, log a warning and
        /// return without calling the listener.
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
                    // A terminal without the BarcodeScan capability gets UnavailableService and
                    // nothing is sent.
                    if (!DoesTerminalSupportBarcodeScan())
                    {
                        string additionalResponse = null;
                        InputResponseHandler.NotifyFailureResult(inputParameters,
                                                                 GetTerminalId(),
                                                                 resultListener,
                                                                 FailureErrorType.UnavailableService,
                                                                 additionalResponse);
                        return;
                    }
                    SendBarcodeScanRequest(inputParameters, resultListener);
                    return;
                }
                logger.Warn("TerminalId: {0}, EcrId: {1}, Start Input of type {2} is called, but not supported.", GetTerminalId(), inputParameters.EcrId, inputParameters.InputType);
            }

        }

        /// <summary>
        /// A running dialogue is reported here as Busy rather than NotAllowed.
        /// </summary>
        private bool NotifyIfNotAllowedToStartInput(InputParameters param, IInputResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string additionalResponse = null;
                InputResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, additionalResponse);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string additionalResponse = null;
                InputResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.Busy, additionalResponse);
                return true;
            }
            return false;
        }

        private bool DoesTerminalSupportBarcodeScan()
        {
            return internalTerminalInformation.IsCapabilitySupported(TerminalCapabilitiesType.BarcodeScan);
        }


        /// <summary>
        /// The barcode request is marked as the session's device dialogue, not a service one, and
        /// its timeout goes to the default device timeout handler.
        /// </summary>
        private void SendBarcodeScanRequest(InputParameters inputParameters, IInputResultListener resultListener)
        {
            NexoSaleToPOIRequest request = InputRequestCreator.CreateBarcodeScanRequestNexo(terminalInformation, inputParameters);
            SetDeviceRequestInProgress(request, resultListener);
            string requestString = messageConverter.ConvertRequestToJson(request);
            ITimeoutListener timeoutListener = CreateDefaultDeviceTimeoutHandler(inputParameters.EcrId, resultListener);
            // The barcode scan is a device dialogue, so its timer is a Device timer, which the input
            // response stops.
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Device, NexoSession.DefaultTimeOutInSeconds, timeoutListener, inputParameters.EcrId);
            SendMessage(requestString, timeout);
        }

        /// <summary>
        /// The checks run under syncLock, and so does the whole start of the print dialogue in
        /// HandlePrintDialogue.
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
        /// Three checks in order: logged out (LoggedOut), a running dialogue (Busy), and a missing
        /// PrinterDocument capability (UnavailableService). The first failing check is the only one
        /// reported.
        /// </summary>
        private bool NotifyIfNotAllowedToStartPrint(PrintParameters param, IPrintResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string additionalResponse = null;
                PrintResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, additionalResponse);
                return true;
            }
            if (IsDialogueInProgress(param.EcrId))
            {
                string additionalResponse = null;
                PrintResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.Busy, additionalResponse);
                return true;
            }
            if (!DoesTerminalSupportPrinting())
            {
                string additionalResponse = null;
                PrintResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.UnavailableService, additionalResponse);
                return true;
            }
            return false;

        }

        private bool DoesTerminalSupportPrinting()
        {
            return internalTerminalInformation.IsCapabilitySupported(TerminalCapabilitiesType.PrinterDocument);
        }

        /// <summary>
        /// Marking the session, sending and timing are all left to NexoPrintDialogueHandler. It
        /// gets the ECR's session, the converter, this handler and the listener, and nothing is
        /// queued here directly.
        /// </summary>
        private void HandlePrintDialogue(PrintParameters printParameters, IPrintResultListener resultListener)
        {
            NexoPrintDialogueHandler handler = new NexoPrintDialogueHandler(printParameters,
                terminalInformation, sessionMap.GetSession(printParameters.EcrId), messageConverter,
                this, resultListener);
            handler.StartHandling();
        }

        /// <summary>
        /// Same locked check-then-send shape as the other API calls. The result arrives later
        /// through the listener.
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
        /// Logged out gives LoggedOut and a running dialogue gives NotAllowed, both through
        /// CardAcquisitionResponseHandler.
        /// </summary>
        private bool NotifyIfNotAllowedToStartGetCardInfo(CardInfoParameters param, ICardInfoResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string additionalResponse = null;
                CardAcquisitionResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, additionalResponse);
                return true;
            }

            if (IsDialogueInProgress(param.EcrId))
            {
                string additionalResponse = null;
                CardAcquisitionResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, additionalResponse);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Card acquisition uses the aborting service timeout handler, like transactions, rather
        /// than the default one.
        /// </summary>
        private void SendCardAcquisitionRequest(CardInfoParameters cardInfoParameters,
                                                ICardInfoResultListener resultListener)
        {
            NexoSaleToPOIRequest request = CardAcquisitionRequestCreator.CreateNexo(terminalInformation,
                                                                                    cardInfoParameters);
            SetServiceRequestInProgress(request, resultListener);
            string requestString = messageConverter.ConvertRequestToJson(request);
            ITimeoutListener timeoutListener = CreateAbortingServiceTimeoutHandler(cardInfoParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, NexoSession.DefaultTimeOutInSeconds, timeoutListener, cardInfoParameters.EcrId);
            SendMessage(requestString, timeout);
        }


        /// <summary>
        /// Reset context is sent as the request built by EnableServiceRequestCreator. Its refusals
        /// are reported through EnableServiceResponseHandler.
        /// </summary>
        public void ResetContext(ResetContextParameters resetContextParameters,
                                 IResetContextResultListener resultListener)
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

        private bool NotifyIfNotAllowedToStartResetContext(ResetContextParameters param, IResetContextResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string additionalResponse = null;
                EnableServiceResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, additionalResponse);
                return true;
            }

            if (IsDialogueInProgress(param.EcrId))
            {
                string additionalResponse = null;
                EnableServiceResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, additionalResponse);
                return true;
            }
            return false;
        }

        private void SendResetContextRequest(ResetContextParameters resetContextParameters,
                                             IResetContextResultListener resultListener)
        {
            // Follows the shared service send pattern with the default service timeout handler.
            NexoSaleToPOIRequest request = EnableServiceRequestCreator.CreateNexo(terminalInformation,
                                                                                  resetContextParameters);
            SetServiceRequestInProgress(request, resultListener);
            string requestString = messageConverter.ConvertRequestToJson(request);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(resetContextParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, NexoSession.DefaultTimeOutInSeconds, timeoutListener, resetContextParameters.EcrId);
            SendMessage(requestString, timeout);
        }

        public void StartBalanceInquiry(BalanceInquiryParameters balanceInquiryParameters,
                                        IBalanceInquiryResultListener resultListener)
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
        /// Logged out gives LoggedOut and a running dialogue gives NotAllowed, both through
        /// BalanceInquiryResponseHandler.
        /// </summary>
        private bool NotifyIfNotAllowedToStartBalanceInquiry(BalanceInquiryParameters param, IBalanceInquiryResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string additionalResponse = null;
                BalanceInquiryResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, additionalResponse);
                return true;
            }

            if (IsDialogueInProgress(param.EcrId))
            {
                string additionalResponse = null;
                BalanceInquiryResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, additionalResponse);
                return true;
            }
            return false;

        }

        private void SendBalanceInquiryRequest(BalanceInquiryParameters balanceInquiryParameters,
                                               IBalanceInquiryResultListener resultListener)
        {
            NexoSaleToPOIRequest request = BalanceInquiryRequestCreator.CreateNexo(terminalInformation,
                                                                                   balanceInquiryParameters);
            SetServiceRequestInProgress(request, resultListener);
            string requestString = messageConverter.ConvertRequestToJson(request);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(balanceInquiryParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, NexoSession.DefaultTimeOutInSeconds, timeoutListener, balanceInquiryParameters.EcrId);
            SendMessage(requestString, timeout);
        }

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
        /// Same two checks and failure types as the other service requests, reported through
        /// AccountSelectionResponseHandler.
        /// </summary>
        private bool NotifyIfNotAllowedToStartAccountSelection(AccountSelectionParameters param, IAccountSelectionResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string additionalResponse = null;
                AccountSelectionResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, additionalResponse);
                return true;
            }

            if (IsDialogueInProgress(param.EcrId))
            {
                string additionalResponse = null;
                AccountSelectionResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, additionalResponse);
                return true;
            }
            return false;

        }

        private void SendAccountSelectionRequest(AccountSelectionParameters accountSelectionParameters,
                                                 IAccountSelectionResultListener resultListener)
        {
            NexoSaleToPOIRequest request = AccountSelectionRequestCreator.CreateNexo(terminalInformation,
                                                                                     accountSelectionParameters);
            SetServiceRequestInProgress(request, resultListener);
            string requestString = messageConverter.ConvertRequestToJson(request);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(accountSelectionParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, NexoSession.DefaultTimeOutInSeconds, timeoutListener, accountSelectionParameters.EcrId);
            SendMessage(requestString, timeout);
        }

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
        /// Same two checks and failure types, reported through
        /// NexoAccountOperationSelectionResponseHandler.
        /// </summary>
        private bool NotifyIfNotAllowedToStartAccountOperationSelection(AccountOperationSelectionParameters param,
                                                                        IAccountOperationSelectionResultListener resultListener)
        {
            if (IsLoggedOut(param.EcrId))
            {
                string additionalResponse = null;
                NexoAccountOperationSelectionResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.LoggedOut, additionalResponse);
                return true;
            }

            if (IsDialogueInProgress(param.EcrId))
            {
                string additionalResponse = null;
                NexoAccountOperationSelectionResponseHandler.NotifyFailureResult(param, GetTerminalId(), resultListener, FailureErrorType.NotAllowed, additionalResponse);
                return true;
            }
            return false;
        }

        private void SendAccountOperationSelectionRequest(AccountOperationSelectionParameters accountOperationSelectionParameters,
                                                          IAccountOperationSelectionResultListener resultListener)
        {
            NexoSaleToPOIRequest request = AccountOperationSelectionRequestCreator.CreateNexo(terminalInformation, accountOperationSelectionParameters);
            SetServiceRequestInProgress(request, resultListener);
            string requestString = messageConverter.ConvertRequestToJson(request);
            ITimeoutListener timeoutListener = CreateDefaultServiceTimeoutHandler(accountOperationSelectionParameters.EcrId, resultListener);
            ProtocolTimeout timeout = CreateProtocolTimeout(ProtocolMessageType.Service, NexoSession.DefaultTimeOutInSeconds, timeoutListener, accountOperationSelectionParameters.EcrId);
            SendMessage(requestString, timeout);
        }

        #endregion // API

        #region Transport callbacks
        // transport callback
        public void OnConnectFailed()
        {
            // Runs directly on the transport's calling thread rather than through the queue.
            // Timers and sessions are therefore reset at once, possibly while the handler thread
            // is processing another event.
            StopAllTimers();
            sessionMap.Reset();
            NotifyConnectionChangedEvent(ConnectionChangedEventType.ConnectFailed);
        }

        // transport callback
        public void OnDataReceived(TransportData data)
        {
            // Bytes are decoded as UTF-8 on the transport's thread. Parsing and dispatch happen
            // later on the handler thread.
            ProtocolEvent evnt = CreateReceiveEvent(data.Bytes);
            NotifyEvent(evnt);
        }

        private ProtocolEvent CreateReceiveEvent(byte[] bytes)
        {
            string messageStr = BytesUtil.ConvertUTF8BytesToString(bytes);
            return new ProtocolEvent(ProtocolEventType.Receive, messageStr, null);
        }

        // transport callback
        public void OnConnectionClosed()
        {
            // Queued rather than handled here, so the reset happens only after events already
            // queued, such as a response received just before the close.
            ProtocolEvent evnt = CreateConnectionClosedEvent();
            NotifyEvent(evnt);
        }

        private ProtocolEvent CreateConnectionClosedEvent()
        {
            return new ProtocolEvent(ProtocolEventType.ConnectionClosed, null, null);
        }
        #endregion // Transport callbacks

        #region Listener notification

        /// <summary>
        /// Builds the event, logs it at Warn and delivers it. It is used for both ConnectFailed and
        /// Closed.
        /// </summary>
        private void NotifyConnectionChangedEvent(ConnectionChangedEventType eventType)
        {
            ConnectionChangedEvent connectionChangedEvent = BuildConnectionChangedEvent(eventType);
            LogConnectionChangedEvent(connectionChangedEvent);
            NotifyConnectionChangedOnNewThread(apiListener, connectionChangedEvent);
        }

        private ConnectionChangedEvent BuildConnectionChangedEvent(ConnectionChangedEventType eventType)
        {
            // The timestamp is local time taken from DateTime.Now.
            return new ConnectionChangedEvent.Builder()
                .Timestamp(DateTime.Now)
                .TerminalInformation(this.terminalInformation)
                .TerminalId(this.terminalInformation.TerminalId)
                .Type(eventType)
                .Build();
        }

        private void LogConnectionChangedEvent(ConnectionChangedEvent connectionChangedEvent)
        {
            logger.Warn("Terminal connection change: {0}", connectionChangedEvent);
        }

        /// <summary>
        /// The listener is passed in as it was read at call time. A new thread per notification
        /// keeps the listener's work off the caller, which may be the transport thread or the
        /// handler thread.
        /// </summary>
        private void NotifyConnectionChangedOnNewThread(IVimApiListener apiListener, ConnectionChangedEvent connectionChangedEvent)
        {
            if (apiListener == null)
            {
                logger.Error("Unable to notify ECR about connection change: {0}. No apiListener available", connectionChangedEvent.Type);
                return;
            }
            // The thread is started and not awaited. Exceptions thrown by the listener stay on
            // that thread and are not caught here.
            new Thread(() => apiListener.OnConnectionChangedEvent(connectionChangedEvent)).Start();
        }

        // transport callback
        public void OnSendFailed(TransportData data, string reason)
        {
            // Called directly by the transport. It only reports SendMessageToTerminalFailed with
            // the given reason and leaves timers and sessions as they are.
            CommunicationErrorEvent communicationErrorEvent = BuildSendMessageFailedEvent(reason);
            LogCommunicationErrorEvent(communicationErrorEvent);
            NotifySendMessageFailedOnNewThread(apiListener, communicationErrorEvent);
        }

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

        private void NotifySendMessageFailedOnNewThread(IVimApiListener apiListener, CommunicationErrorEvent communicationErrorEvent)
        {
            if (apiListener == null)
            {
                logger.Error("Unable to notify ECR about failure to send message. No apiListener available: {0}", communicationErrorEvent.Details);
                return;
            }

            // As with connection changes, each error gets its own thread so the transport's caller
            // is not held up by the listener.
            new Thread(() => apiListener.OnCommunicationErrorEvent(communicationErrorEvent)).Start();
        }
        #endregion // Listener notification

        #region Factory methods
        /// <summary>
        /// Each factory binds its handler to the ECR's session as it is when the request is sent.
        /// </summary>
        private ITimeoutListener CreateDefaultServiceTimeoutHandler(string ecrId, ITimeoutListener resultListener)
        {
            return new DefaultServiceTimeoutHandler(sessionMap.GetSession(ecrId), resultListener);
        }

        private ITimeoutListener CreateDefaultDeviceTimeoutHandler(string ecrId, ITimeoutListener resultListener)
        {
            return new DefaultDeviceTimeoutHandler(sessionMap.GetSession(ecrId), resultListener);
        }

        private ITimeoutListener CreateTransactionTimeoutHandler(string ecrId, ITransactionResultListener resultListener)
        {
            return new TransactionTimeoutHandler(sessionMap.GetSession(ecrId), resultListener);
        }

        /// <summary>
        /// Besides the session and listener, this handler also gets the terminal information, the
        /// ECR id, the converter and this object.
        /// </summary>
        private ITimeoutListener CreateAbortingServiceTimeoutHandler(string ecrId, ITimeoutListener resultListener)
        {
            return new NexoAbortingServiceTimeoutHandler(terminalInformation, ecrId, sessionMap.GetSession(ecrId), messageConverter, this, resultListener);
        }
        #endregion // Factory methods

        #region Handle requests
        /// <summary>
        /// Stores the request and listener as the session's service dialogue. Later lookups, such
        /// as the abort header and the login-in-progress check, read it from there.
        /// </summary>
        private void SetServiceRequestInProgress(NexoSaleToPOIRequest request, IResultListener resultListener)
        {
            sessionMap.GetSession(request.MessageHeader.SaleID).StartServiceDialogue(request, resultListener);
        }

        /// <summary>
        /// The device counterpart. IsDeviceDialogueInProgress and the abort header lookup read what
        /// is stored here.
        /// </summary>
        private void SetDeviceRequestInProgress(NexoSaleToPOIRequest request, IResultListener resultListener)
        {
            sessionMap.GetSession(request.MessageHeader.SaleID).StartDeviceDialogue(request, resultListener);
        }
        #endregion // Handle requests

        #region Validators and checkers
        /// <summary>
        /// Reads the session's LoggedOut flag. Every check in this region goes through
        /// sessionMap.GetSession with the ECR id.
        /// </summary>
        private bool IsLoggedOut(string ecrId)
        {
            return sessionMap.GetSession(ecrId).LoggedOut;
        }

        /// <summary>
        /// Busy means either a service dialogue or a device dialogue is running for this ECR. One
        /// of each is enough to block most new requests.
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
        #endregion // Validators and checkers

        #region Helpers
        /// <summary>
        /// Returns null when no listener is given, and a null timeout later starts no timer. It is
        /// static because it needs no instance state.
        /// </summary>
        public static ProtocolTimeout CreateProtocolTimeout(ProtocolMessageType messageType, int timeoutInSeconds, ITimeoutListener listener, string ecrId)
        {
            if (listener == null)
            {
                return null;
            }
            return new ProtocolTimeout(messageType, timeoutInSeconds, listener, ecrId);
        }

        private string GetTerminalId()
        {
            return terminalInformation.TerminalId;
        }
        #endregion // Helpers

        #region IProtocolSender

        /// <summary>
        /// Input responses answer a terminal's input request using its header. Like the other
        /// responses here, they are queued without a timeout.
        /// </summary>
        public void SendTextInputResponse(MessageHeader requestHeader, InputRequest inputRequest, string inputText)
        {
            NexoSaleToPOIResponse response = InputResponseCreator.CreateTextResponseNexo(requestHeader, inputRequest, inputText);
            string responseString = messageConverter.ConvertResponseToJson(response);
            SendMessage(responseString, null);
        }


        public void SendSignatureInputResponse(MessageHeader requestHeader, InputRequest inputRequest, Api.Common.SignatureCapture.Signature inputSignature)
        {
            NexoSaleToPOIResponse response = InputResponseCreator.CreateSignatureResponseNexo(requestHeader, inputRequest, inputSignature);
            string responseString = messageConverter.ConvertResponseToJson(response);
            SendMessage(responseString, null);
        }

        public void SendConfirmationInputResponse(MessageHeader requestHeader, InputRequest inputRequest, ConfirmType inputConfirmType)
        {
            NexoSaleToPOIResponse response = InputResponseCreator.CreateConfirmationResponseNexo(requestHeader, inputRequest, inputConfirmType);
            string responseString = messageConverter.ConvertResponseToJson(response);
            SendMessage(responseString, null);
        }


        /// <summary>
        /// Reports the input as cancelled using ErrorCondition.Cancel, carrying the caller's
        /// additional text.
        /// </summary>
        public void SendCancelledInputResponse(MessageHeader requestHeader, InputRequest inputRequest,
                                               string additionalResponse)
        {
            NexoSaleToPOIResponse response = InputResponseCreator.CreateFailureResponseNexo(requestHeader, inputRequest, ErrorCondition.Cancel, additionalResponse);
            string responseString = messageConverter.ConvertResponseToJson(response);
            SendMessage(responseString, null);
        }


        /// <summary>
        /// Builds a success response correlated with the terminal's print request header and queues
        /// it with no timer.
        /// </summary>
        public void SendPrintSuccessResponse(MessageHeader requestHeader, PrintRequest printRequest)
        {
            NexoSaleToPOIResponse response = PrintResponseCreator.CreateSuccessResponseNexo(requestHeader, printRequest);
            string responseString = messageConverter.ConvertResponseToJson(response);
            SendMessage(responseString, null);
        }

        /// <summary>
        /// Always reports DeviceOut with the same fixed text, whatever made the ECR print fail.
        /// </summary>
        public void SendPrintFailureResponse(MessageHeader requestHeader, PrintRequest printRequest)
        {
            NexoSaleToPOIResponse response = PrintResponseCreator.CreateFailureResponseNexo(requestHeader, printRequest,
                ErrorCondition.DeviceOut, "Printer is temporary out of service: ECR software failed to complete print");
            string responseString = messageConverter.ConvertResponseToJson(response);
            SendMessage(responseString, null);
        }

        /// <summary>
        /// Only queues the message. The actual send, and the start of any timer, happen on the
        /// handler thread in queue order, so any thread may call this.
        /// </summary>
        public void SendMessage(string message, ProtocolTimeout timeout)
        {
            ProtocolEvent evnt = CreateSendEvent(message, timeout);
            NotifyEvent(evnt);
        }

        private ProtocolEvent CreateSendEvent(string message, ProtocolTimeout timeout)
        {
            return new ProtocolEvent(ProtocolEventType.Send, message, timeout);
        }

        #endregion // IProtocolSender

        #region Timers
        /// <summary>
        /// Ignores a null timeout, a non-positive duration such as 0 or -1 seconds, or a missing
        /// listener. Otherwise the timer later calls OnTimeout with this timeout as its source.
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
        /// The expiry is only posted as a Timeout event, so it is handled on the handler thread in
        /// order with sends and receives. A source that is not a ProtocolTimeout fails the cast,
        /// which is caught and logged.
        /// </summary>
        internal void OnTimeout(object source)
        {
            try
            {
                // Post to event queue
                ProtocolTimeout timeout = (ProtocolTimeout)source;
                ProtocolEvent evnt = CreateTimeoutEvent(timeout);
                NotifyEvent(evnt);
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
        /// Stops the timer registered for this message type. It is called on the handler thread
        /// when a timeout fires and is available to other dialogue code through this object.
        /// </summary>
        public void StopTimer(ProtocolMessageType type)
        {
            timer.StopTimer(type);
        }

        internal void StopAllTimers()
        {
            timer.StopAllTimers();
        }

        /// <summary>
        /// Restarts the timer of this type with a new duration in seconds rather than the one it
        /// was started with.
        /// </summary>
        public void ResetTimer(ProtocolMessageType type, int timeoutInSeconds)
        {
            timer.RestartTimer(type, timeoutInSeconds);
        }
        #endregion // Timers

        #region Transport wrapper
        /// <summary>
        /// Runs directly on the calling thread, not through the event queue, so it can overtake
        /// queued sends.
        /// </summary>
        public void CloseTransportConnection()
        {
            transportHandler.CloseConnection();
        }

        /// <summary>
        /// Keep-alive start and stop are passed straight to the transport, outside the event queue.
        /// </summary>
        public void StartTransportKeepAlive()
        {
            transportHandler.StartTransportKeepAlive();
        }

        public void StopTransportKeepAlive()
        {
            transportHandler.StopTransportKeepAlive();
        }

        #endregion // Transport wrapper

        #region Thread and event handling
        /// <summary>
        /// Does nothing while a previous thread is alive. Otherwise it re-arms keepRunning and
        /// starts a fresh thread, which works because RunThread clears the field on exit.
        /// </summary>
        private void StartProtocolHandlerThread()
        {
            if (thread != null && thread.IsAlive)
            {
                logger.Info("NexoProtocolHandler thread already executing");
                return;
            }

            keepRunning = true;
            thread = new Thread(RunThread);
            thread.Start();
        }

        /// <summary>
        /// Stops the loop by queueing Terminate rather than interrupting, so events queued before
        /// it are handled first. The method returns without waiting for the thread to end.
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

        private void RunThread()
        {
            logger.Info("Start NexoProtocolHandler");

            // Loop waiting for events
            HandleEventLoop();
            // Cleared so that StartProtocolHandlerThread finds no thread and a later Initialise
            // can start a new one.
            thread = null;

            logger.Info("Exit NexoProtocolHandler");
        }

        private void HandleEventLoop()
        {
            // Events left over from before this loop are removed unprocessed. Examples are sends
            // queued before Initialise or events that arrived after a previous Terminate. The body
            // is empty because each TryTake removes one event, until none remain.
            if (eventQueue.Count > 0)
            {
                logger.Warn("Clearing event queue on start. Events cleared: {0}", eventQueue.Count);
                ProtocolEvent event_;
                do
                {
                    // do nothing
                } while (eventQueue.TryTake(out event_));
            }
            try
            {
                // Exceptions from a single event are logged and the loop continues, so one bad
                // message does not stop the handler. An exception outside HandleEvent, such as
                // from Take, ends the loop and the thread.
                while (keepRunning)
                {
                    ProtocolEvent evnt = WaitForEvent();
                    try
                    {
                        HandleEvent(evnt);
                    }
                    catch (Exception handleEx)
                    {
                        logger.Error(handleEx, "Exception while handling event");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in event loop");
            }
        }

        /// <summary>
        /// A null event is ignored, and a failed Add is logged and the event lost. Callers on any
        /// thread return right after adding.
        /// </summary>
        internal void NotifyEvent(ProtocolEvent evnt)
        {
            if (evnt == null)
            {
                return;
            }
            // Post to event queue
            try
            {
                eventQueue.Add(evnt);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to put event in queue:");
            }
        }

        private ProtocolEvent WaitForEvent()
        {
            // Blocks the handler thread until some thread adds an event.
            return eventQueue.Take();
        }

        /// <summary>
        /// Dispatches on event type. Unknown types are logged and ignored.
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
                    // Ends the loop after this event. Events still in the queue stay there until a
                    // later start clears them.
                    keepRunning = false;
                    break;
                default:
                    break;
            }
        }

        private void LogEvent(ProtocolEvent evnt)
        {
            // Logs the full load at Info, which for Send and Receive events is the whole JSON
            // message.
            logger.Info("TerminalId: {0}, Handle event: Type: {1}, Load: {2}", GetTerminalId(), evnt.Type, evnt.Load);
        }
        #endregion // Thread and event handling

        #region Event handlers
        /// <summary>
        /// The timer starts before the bytes reach the transport. A null timeout, as used for
        /// aborts and for input and print responses, starts none.
        /// </summary>
        private void HandleSendEvent(ProtocolEvent evnt)
        {
            StartTimer(evnt.Timeout);

            byte[] requestBytes = BytesUtil.ConvertStringToUTF8Bytes(evnt.Load);
            // The message is sent as UTF-8 bytes of type ApplicationMessage. A failure is reported
            // back through OnSendFailed by the transport.
            transportHandler.SendData(new TransportData(TransportDataType.ApplicationMessage, requestBytes));
        }

        private void HandleReceiveEvent(ProtocolEvent evnt)
        {
            string messageString = evnt.Load;
            // A Receive event without a load is logged at Error and dropped without further
            // handling.
            if (messageString == null)
            {
                logger.Error("TerminalId: {0}, Discarding received event with no load", GetTerminalId());
                return;
            }
            // A new NexoMessageHandler is created for each message and given the converter, this
            // handler, the sessions, the terminal information and the API listener. Decoding and
            // dispatch of the terminal's message happen there.
            NexoMessageHandler handler = new NexoMessageHandler(messageConverter, this, sessionMap, internalTerminalInformation, apiListener);
            handler.Handle(messageString);
        }

        /// <summary>
        /// The same reset as a failed connect, but reported as Closed and carried out in queue
        /// order on the handler thread.
        /// </summary>
        private void HandleConnectionClosedEvent()
        {
            StopAllTimers();
            sessionMap.Reset();
            NotifyConnectionChangedEvent(ConnectionChangedEventType.Closed);
        }

        /// <summary>
        /// Stops the expired type's timer, then notifies that timeout's own listener with its ECR
        /// id and the terminal id. The session is not changed here.
        /// </summary>
        private void HandleTimeoutEvent(ProtocolEvent evnt)
        {
            ProtocolTimeout protocolTimeout = evnt.Timeout;
            // Timeout events are built from the timer's source object. A null one is logged and
            // dropped.
            if (protocolTimeout == null)
            {
                logger.Error("TerminalId: {0}, Discarding empty Timeout event", GetTerminalId());
                return;
            }
            StopTimer(protocolTimeout.MessageType);
            TimeoutReason timeoutReason = BuildTimeoutReason(protocolTimeout.EcrId);
            LogTimeoutEvent(protocolTimeout, timeoutReason);
            NotifyTimeoutOnNewThread(protocolTimeout.TimeoutListener, timeoutReason);
        }

        /// <summary>
        /// Carries only the ECR id from the expired timeout and this handler's terminal id.
        /// </summary>
        private TimeoutReason BuildTimeoutReason(string ecrId)
        {
            return new TimeoutReason.Builder()
                .EcrId(ecrId)
                .TerminalId(GetTerminalId())
                .Build();
        }

        private void LogTimeoutEvent(ProtocolTimeout timeout, TimeoutReason timeoutReason)
        {
            logger.Warn("TerminalId: {0}, EcrId: {1}, Timeout occurred! Type: {2}, Timeout in seconds: {3}, TimeoutReason: {4}",
                GetTerminalId(), timeout.EcrId, timeout.MessageType, timeout.TimeoutInSeconds, timeoutReason);
        }

        /// <summary>
        /// A missing listener is only logged at Warn, and no one is notified.
        /// </summary>
        private void NotifyTimeoutOnNewThread(ITimeoutListener listener, TimeoutReason timeoutReason)
        {
            if (listener == null)
            {
                logger.Warn("Unable to notify ECR about timeout. No TimeoutListener available: {0}", timeoutReason);
                return;
            }

            // A new thread per timeout keeps the listener's work off the handler thread, so later
            // events keep flowing while it runs.
            new Thread(() => listener.OnTimeout(timeoutReason)).Start();
        }
        #endregion // Event handlers
    }
}
