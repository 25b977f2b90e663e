/*
 * Delivers an Epas transaction status response to the ITransactionStatusResultListener registered
 * on the session. Handle checks for a listener and ends the service dialogue on both paths, then
 * branches on the response's Result. Success and Failure results are each converted by
 * TransactionStatusResultCreator, logged at Info level and passed to the listener on a newly
 * started thread. Any other result is only logged as an error. NotifyFailureResult lets other code
 * report a failure built from request parameters through the same log-and-notify steps.
 */
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
    internal static class EpasTransactionStatusResponseHandler
    {
        public static void Handle(ISession session, MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, EpasTransactionStatusResponse transactionStatusResponse)
        {
            // With no listener the response is logged and dropped, but the dialogue is still ended
            // so the session is not left inside it.
            if (!HasTransactionStatusResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received TransactionStatusResponse. No TransactionStatusResultListener available", responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }

            // The listener is read while the dialogue is still open, and the dialogue is ended
            // before any callback starts, so listener code always runs after the dialogue has
            // closed.
            var listener = GetTransactionStatusResultListener(session);
            session.EndServiceDialogue();

            HandleTransactionStatus(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse, listener);
        }

        private static bool HasTransactionStatusResultListener(ISession session) => session.HasListener<ITransactionStatusResultListener>();

        private static ITransactionStatusResultListener GetTransactionStatusResultListener(ISession session) => session.GetListener<ITransactionStatusResultListener>();

        private static void HandleTransactionStatus(MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, EpasTransactionStatusResponse transactionStatusResponse, ITransactionStatusResultListener listener)
        {
            // Only Success and Failure reach the listener. For any other Result value the listener
            // is never called, so the ECR gets no callback for that response.
            switch (transactionStatusResponse.Response.Result)
            {
                case Result.Success:
                    var transactionStatusResult = BuildTransactionStatusResult(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
                    LogTransactionStatusResult(transactionStatusResult);
                    // The callback runs on its own thread, so Handle returns without waiting for
                    // listener code. An exception thrown by the listener surfaces on that thread,
                    // not in Handle's caller.
                    NotifySuccessOnNewThread(listener, transactionStatusResult);
                    break;
                case Result.Failure:
                    var transactionStatusFailure = BuildTransactionStatusFailure(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
                    LogTransactionStatusFailureResult(transactionStatusFailure);
                    NotifyFailureOnNewThread(listener, transactionStatusFailure);
                    break;
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled TransactionStatusResponse result: '{2}'", responseHeader.POIID, responseHeader.SaleID, transactionStatusResponse.Response.Result);
                    break;
            }
        }

        private static TransactionStatusResult BuildTransactionStatusResult(MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, EpasTransactionStatusResponse transactionStatusResponse) =>
            TransactionStatusResultCreator.CreateEpas(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);

        private static TransactionStatusFailureResult BuildTransactionStatusFailure(MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, EpasTransactionStatusResponse transactionStatusResponse) =>
            TransactionStatusResultCreator.CreateFailureEpas(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);

        private static void LogTransactionStatusResult(TransactionStatusResult result) =>
            logger.Info("TerminalId: {0}, EcrId: {1}, TransactionStatus success: {2}", result.TerminalId, result.EcrId, result);

        private static void LogTransactionStatusFailureResult(TransactionStatusFailureResult result) =>
            logger.Info("TerminalId: {0}, EcrId: {1}, Transaction status failure: {2}", result.TerminalId, result.EcrId, result);

        /// <summary>
        /// Used for failures not taken from a terminal response: the failure is built from the
        /// error type, the request parameters, the terminal id and extra reason text. Unlike
        /// Handle, this path does not end the service dialogue.
        /// </summary>
        internal static void NotifyFailureResult(TransactionStatusParameters param, string terminalId, ITransactionStatusResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var transactionStatusFailure = TransactionStatusResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogTransactionStatusFailureResult(transactionStatusFailure);
            NotifyFailureOnNewThread(listener, transactionStatusFailure);
        }

        /// <summary>
        /// Each call starts a separate new thread with default settings. Notifications from
        /// different calls therefore carry no ordering guarantee relative to each other.
        /// </summary>
        private static void NotifySuccessOnNewThread(ITransactionStatusResultListener listener, TransactionStatusResult transactionStatusResult)
        {
            new System.Threading.Thread(() =>
            {
                listener.OnSuccess(transactionStatusResult);
            }).Start();
        }

        private static void NotifyFailureOnNewThread(ITransactionStatusResultListener listener, TransactionStatusFailureResult transactionStatusFailure)
        {
            new System.Threading.Thread(() =>
            {
                listener.OnFailure(transactionStatusFailure);
            }).Start();
        }

        /// <summary>
        /// The logger is named after this type's full name, so its entries can be filtered by that
        /// name.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasTransactionStatusResponseHandler).ToString());
    }
}
