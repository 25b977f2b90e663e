/*
 * Turns a reconciliation response from the terminal into a success or failure result for the
 * session's reconciliation listener and ends the session's service dialogue. Handle checks for a
 * listener first. It calls EndServiceDialogue whether or not a listener is found, then returns
 * early if none is registered. HandleReconciliationResponse branches on the response's Result
 * value and builds each result through ReconciliationResultCreator from both the request and the
 * response. Every listener callback runs on a newly started thread, so none of the entry points
 * waits for the listener to finish.
 */
using System.Threading;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Handlers.Response
{
    internal static class ReconciliationResponseHandler 
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(ReconciliationResponseHandler).ToString());

        /// <summary>
        /// Every call ends the service dialogue exactly once, on both the missing-listener path and
        /// the normal path.
        /// </summary>
        public static void Handle(ISession session, MessageHeader requestHeader, ReconciliationRequest reconciliationRequest, MessageHeader responseHeader, ReconciliationResponse reconciliationResponse)
        {
            if (!HasReconciliationResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received ReconciliationResponse. No ReconciliationResultListener available",
                    responseHeader.POIID, responseHeader.SaleID);
                // Ended even when the response cannot be delivered, so a missing listener does not
                // leave the dialogue open.
                session.EndServiceDialogue();
                return;
            }

            IReconciliationResultListener listener = GetReconciliationResultListener(session);
            // Ended after the listener lookup but before the result is built, so the session is
            // out of the dialogue by the time OnSuccess or OnFailure runs. This also holds when
            // the Result value is unhandled and only logged.
            session.EndServiceDialogue();

            HandleReconciliationResponse(requestHeader, reconciliationRequest, responseHeader, reconciliationResponse, listener);
        }

        private static bool HasReconciliationResultListener(ISession session)
        {
            return session.HasListener<IReconciliationResultListener>();
        }

        private static IReconciliationResultListener GetReconciliationResultListener(ISession session)
        {
            return session.GetListener<IReconciliationResultListener>();
        }

        private static void HandleReconciliationResponse(MessageHeader requestHeader, ReconciliationRequest reconciliationRequest, MessageHeader responseHeader, ReconciliationResponse reconciliationResponse, IReconciliationResultListener listener)
        {
            // Only Success and Failure produce a callback. Any other value is logged with the
            // response header's ids, and the listener is never told about it.
            switch (reconciliationResponse.Response.Result)
            {
                case Result.Success:
                    ReconciliationResult successResult = BuildReconciliationSuccessResult(requestHeader, reconciliationRequest, responseHeader, reconciliationResponse);
                    LogReconciliationSuccessResult(successResult);
                    NotifySuccessOnNewThread(listener, successResult);
                    break;

                case Result.Failure:
                    ReconciliationFailureResult failureResult = BuildReconciliationFailureResult(requestHeader, reconciliationRequest, responseHeader, reconciliationResponse);
                    LogReconciliationFailureResult(failureResult);
                    NotifyFailureOnNewThread(listener, failureResult);
                    break;

                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled ReconciliationResponse result: '{2}'", responseHeader.POIID, responseHeader.SaleID, reconciliationResponse.Response.Result);
                    break;
            }
        }

        private static ReconciliationResult BuildReconciliationSuccessResult(MessageHeader requestHeader, ReconciliationRequest reconciliationRequest, MessageHeader responseHeader, ReconciliationResponse reconciliationResponse)
        {
            // The creator receives both headers and bodies, so a result can carry data from the
            // request as well as from the terminal's reply.
            return ReconciliationResultCreator.Create(requestHeader, reconciliationRequest, responseHeader, reconciliationResponse);
        }

        private static ReconciliationFailureResult BuildReconciliationFailureResult(MessageHeader requestHeader, ReconciliationRequest reconciliationRequest, MessageHeader responseHeader, ReconciliationResponse reconciliationResponse)
        {
            return ReconciliationResultCreator.CreateFailure(requestHeader, reconciliationRequest, responseHeader, reconciliationResponse);
        }

        private static void LogReconciliationSuccessResult(ReconciliationResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Reconciliation success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogReconciliationFailureResult(ReconciliationFailureResult result)
        {
            // The same log format serves failure responses and parameter-built failures, so both
            // show up alike in the log.
            logger.Info("TerminalId: {0}, EcrId: {1}, Reconciliation failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Builds a failure from the reconciliation parameters, terminal id, error type and extra
        /// reason instead of a terminal response. It neither touches a session nor ends a dialogue,
        /// so any dialogue handling is left to the caller. The listener is passed in directly and
        /// must be non-null.
        /// </summary>
        internal static void NotifyFailureResult(ReconciliationParameters param, string terminalId, IReconciliationResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var failureResult = ReconciliationResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogReconciliationFailureResult(failureResult);
            NotifyFailureOnNewThread(listener, failureResult);
        }

        private static void NotifySuccessOnNewThread(IReconciliationResultListener listener, ReconciliationResult result)
        {
            // A new thread per callback means Handle returns right after starting it. An exception
            // from the listener stays on that thread and does not reach Handle or
            // NotifyFailureResult.
            new Thread(() => listener.OnSuccess(result)).Start();
        }

        private static void NotifyFailureOnNewThread(IReconciliationResultListener listener, ReconciliationFailureResult result)
        {
            // Failure callbacks follow the same rule as success callbacks, so two results
            // delivered close together may reach the listener in either order.
            new Thread(() => listener.OnFailure(result)).Start();
        }
    }
}
