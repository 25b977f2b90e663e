/*
 * Turns a reconciliation response from the terminal into a result for the
 * IReconciliationResultListener registered on the session. Handle checks that a listener exists
 * and otherwise drops the response after logging. HandleReconciliationResponse then branches on
 * the response's Result, building a ReconciliationResult on Success or a
 * ReconciliationFailureResult on Failure. Each result is logged at Info level and then handed to
 * the listener on a newly started thread, so Handle does not wait for the listener.
 * NotifyFailureResult is the static route for failures known without any response, and it builds
 * them from the ReconciliationParameters instead.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
    using System.Threading;
    using Api.Common;
    using Api.Listeners;
    using Api.Parameters;
    using Api.Results;
    using Internal.Protocol.Epas.Json.TransportObjects.Common;
    using Internal.Protocol.Epas.Json.TransportObjects.Request;
    using Internal.Protocol.Epas.Json.TransportObjects.Response;
    using Internal.ResultCreators;
    using NLog;

    internal class ReconciliationResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(ReconciliationResponseHandler).ToString());

        /// <summary>
        /// Used only to look up the listener, and this handler changes no session state.
        /// </summary>
        private readonly EpasSession session;

        public ReconciliationResponseHandler(EpasSession epasSession)
        {
            this.session = epasSession;
        }

        public void Handle(MessageHeader requestHeader, ReconciliationRequest reconciliationRequest, MessageHeader responseHeader, ReconciliationResponse reconciliationResponse)
        {
            if (!this.HasReconciliationResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received ReconciliationResponse. No ReconciliationResultListener available", responseHeader.POIID, responseHeader.SaleID);

                return;
            }

            var listener = this.GetReconciliationResultListener();

            this.HandleReconciliationResponse(listener, requestHeader, reconciliationRequest, responseHeader, reconciliationResponse);
        }

        private bool HasReconciliationResultListener()
        {
            return this.session.HasListener<IReconciliationResultListener>();
        }

        private IReconciliationResultListener GetReconciliationResultListener()
        {
            return this.session.GetListener<IReconciliationResultListener>();
        }

        private void HandleReconciliationResponse(IReconciliationResultListener listener, MessageHeader requestHeader, ReconciliationRequest reconciliationRequest, MessageHeader responseHeader, ReconciliationResponse reconciliationResponse)
        {
            // Only the Result field picks the branch. The rest of the request and response is
            // passed whole to ReconciliationResultCreator.
            switch (reconciliationResponse.Response.Result)
            {
                case Result.Success:
                    var reconciliationResult = this.BuildReconciliationSuccessResult(requestHeader, reconciliationRequest, responseHeader, reconciliationResponse);

                    // Logging happens before the thread starts, so the entry is written before the
                    // listener is even started.
                    LogReconciliationSuccessResult(reconciliationResult);

                    NotifySuccessToListenerOnNewThread(listener, reconciliationResult);

                    break;

                case Result.Failure:
                    var reconciliationFailureResult = this.BuildReconciliationFailureResult(requestHeader, reconciliationRequest, responseHeader, reconciliationResponse);

                    LogReconciliationFailureResult(reconciliationFailureResult);

                    NotifyFailureToListenerOnNewThread(listener, reconciliationFailureResult);

                    break;

                // Any other result is logged as an error, and neither OnSuccess nor OnFailure is
                // called.
                default:

                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled ReconciliationResponse result:{2}", responseHeader.POIID, responseHeader.SaleID, reconciliationResponse.Response.Result);

                    break;
            }
        }

        private ReconciliationResult BuildReconciliationSuccessResult(MessageHeader requestHeader, ReconciliationRequest reconciliationRequest, MessageHeader responseHeader, ReconciliationResponse reconciliationResponse)
        {
            return ReconciliationResultCreator.Create(requestHeader, reconciliationRequest, responseHeader, reconciliationResponse);
        }

        private ReconciliationFailureResult BuildReconciliationFailureResult(MessageHeader requestHeader, ReconciliationRequest reconciliationRequest, MessageHeader responseHeader, ReconciliationResponse reconciliationResponse)
        {
            return ReconciliationResultCreator.CreateFailure(requestHeader, reconciliationRequest, responseHeader, reconciliationResponse);
        }

        private void LogReconciliationSuccessResult(ReconciliationResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Reconciliation success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogReconciliationFailureResult(ReconciliationFailureResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Reconciliation failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Needs no instance, so callers without a handler can report a failure. The error type and
        /// additional reason go into the failure result together with the parameters and terminal
        /// id.
        /// </summary>
        internal static void NotifyFailureResult(ReconciliationParameters param, string terminalId, IReconciliationResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var reconciliationFailureResult = ReconciliationResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);

            LogReconciliationFailureResult(reconciliationFailureResult);

            NotifyFailureToListenerOnNewThread(listener, reconciliationFailureResult);
        }

        private void NotifySuccessToListenerOnNewThread(IReconciliationResultListener listener, ReconciliationResult result)
        {
            // A new thread per notification keeps Handle from blocking on the listener. Exceptions
            // from OnSuccess are raised on that thread, not in Handle's caller.
            new Thread(() => listener.OnSuccess(result)).Start();
        }

        private static void NotifyFailureToListenerOnNewThread(IReconciliationResultListener listener, ReconciliationFailureResult result)
        {
            new Thread(() => listener.OnFailure(result)).Start();
        }
    }
}
