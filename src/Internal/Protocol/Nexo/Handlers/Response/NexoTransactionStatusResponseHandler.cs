/*
 * Processes a Nexo transaction status response and reports it to the session's transaction status
 * listener. Handle follows the shared handler sequence: it checks for a listener, ends the service
 * dialogue, then switches on the response's Result. Success and failure results come from
 * TransactionStatusResultCreator's Nexo-specific CreateNexo and CreateFailureNexo.
 * NotifyFailureResult instead uses the creator's parameter-based CreateFailure. Every result is
 * logged before the listener is called on a new thread.
 */
using System.Threading;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Handlers.Response
{
    internal static class NexoTransactionStatusResponseHandler
    {
        /// <summary>
        /// Logger for this handler. Error entries use the response header's POIID and SaleID, and
        /// result entries use the result's TerminalId and EcrId.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(NexoTransactionStatusResponseHandler).ToString());

        public static void Handle(ISession session, MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, NexoTransactionStatusResponse transactionStatusResponse)
        {
            // Handle ends the dialogue on this path as well, so it is ended whether or not a
            // listener exists.
            if (!HasTransactionStatusResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received TransactionStatusResponse. No TransactionStatusResultListener available", responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }

            // The listener is fetched, then the dialogue is ended, then the response is processed.
            // A result that fails to build therefore leaves the dialogue already ended.
            ITransactionStatusResultListener listener = GetTransactionStatusResultListener(session);
            session.EndServiceDialogue();

            HandleTransactionStatus(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse, listener);
        }

        private static bool HasTransactionStatusResultListener(ISession session)
        {
            return session.HasListener<ITransactionStatusResultListener>();
        }

        private static ITransactionStatusResultListener GetTransactionStatusResultListener(ISession session)
        {
            return session.GetListener<ITransactionStatusResultListener>();
        }

        private static void HandleTransactionStatus(MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, NexoTransactionStatusResponse transactionStatusResponse, ITransactionStatusResultListener listener)
        {
            // Success and Failure are the only values that lead to a callback. Any other Result is
            // logged as an error, and the listener gets neither OnSuccess nor OnFailure.
            switch (transactionStatusResponse.Response.Result)
            {
                case Result.Success:
                    TransactionStatusResult transactionStatusResult = BuildTransactionStatusResult(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
                    LogTransactionStatusResult(transactionStatusResult);

                    NotifySuccessOnNewThread(listener, transactionStatusResult);
                    break;
                case Result.Failure:
                    TransactionStatusFailureResult transactionStatusFailure = BuildTransactionStatusFailure(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
                    LogTransactionStatusFailureResult(transactionStatusFailure);

                    NotifyFailureOnNewThread(listener, transactionStatusFailure);
                    break;
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled TransactionStatusResponse result: '{2}'", responseHeader.POIID, responseHeader.SaleID, transactionStatusResponse.Response.Result);
                    break;
            }
        }

        private static TransactionStatusResult BuildTransactionStatusResult(MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, NexoTransactionStatusResponse transactionStatusResponse)
        {
            // The Nexo overloads take the NexoTransactionStatusResponse type, unlike the
            // parameter-based CreateFailure used by NotifyFailureResult.
            return TransactionStatusResultCreator.CreateNexo(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
        }

        private static TransactionStatusFailureResult BuildTransactionStatusFailure(MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, NexoTransactionStatusResponse transactionStatusResponse)
        {
            return TransactionStatusResultCreator.CreateFailureNexo(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
        }

        private static void LogTransactionStatusResult(TransactionStatusResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, TransactionStatus success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogTransactionStatusFailureResult(TransactionStatusFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Transaction status failure: {2}", result.TerminalId, result.EcrId, result);
        }

        internal static void NotifyFailureResult(TransactionStatusParameters param, string terminalId, ITransactionStatusResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            // This failure is built from the transaction status parameters, terminal id, error
            // type and extra reason, with no request header or response. It shares the logger and
            // delivery method with the response path.
            TransactionStatusFailureResult transactionStatusFailureResult = TransactionStatusResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogTransactionStatusFailureResult(transactionStatusFailureResult);

            NotifyFailureOnNewThread(listener, transactionStatusFailureResult);
        }

        private static void NotifySuccessOnNewThread(ITransactionStatusResultListener listener, TransactionStatusResult transactionStatusResult)
        {
            // Starts a new thread per notification. Handle returns once the thread starts, and any
            // exception from the listener stays on that thread.
            new Thread(() => listener.OnSuccess(transactionStatusResult)).Start();
        }

        private static void NotifyFailureOnNewThread(ITransactionStatusResultListener listener, TransactionStatusFailureResult transactionStatusFailure)
        {
            new Thread(() => listener.OnFailure(transactionStatusFailure)).Start();
        }
    }
}
