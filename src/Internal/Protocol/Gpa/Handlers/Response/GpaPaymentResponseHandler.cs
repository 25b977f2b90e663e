/*
 * Turns a matched GPA payment response into a transaction result and delivers it to the session's
 * ITransactionResultListener. Handle first ensures a listener exists and ends the service dialogue
 * in either case. It then builds a success or failure result from the request/response pair, logs
 * it, and calls the listener on a new thread. The logging and new-thread helpers are internal, so
 * callers outside this class can reuse them.
 */
using System.Threading;
using NLog;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Handlers.Response
{
    internal static class GpaPaymentResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(GpaPaymentResponseHandler).ToString());

        /// <summary>
        /// The service dialogue is ended on every path through this method, including when no
        /// listener is registered.
        /// </summary>
        public static void Handle(ISession session, MessageHeader requestHeader, GpaPaymentRequest paymentRequest, MessageHeader responseHeader, GpaPaymentResponse paymentResponse)
        {
            // With no listener, nothing is built or delivered; the response is only logged and
            // dropped.
            if (!HasTransactionResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received PaymentResponse. No TransactionResultListener available", responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }

            // The listener is fetched before the dialogue ends, and the result is built after it
            // ends.
            ITransactionResultListener listener = GetTransactionResultListener(session);
            session.EndServiceDialogue();

            HandlePaymentResponse(requestHeader, paymentRequest, responseHeader, paymentResponse, listener);
        }

        private static bool HasTransactionResultListener(ISession session)
        {
            return session.HasListener<ITransactionResultListener>();
        }

        private static ITransactionResultListener GetTransactionResultListener(ISession session)
        {
            return session.GetListener<ITransactionResultListener>();
        }

        /// <summary>
        /// Only Success and Failure produce a result. Any other value is logged and the listener is
        /// never called, although the dialogue has already been ended.
        /// </summary>
        private static void HandlePaymentResponse(MessageHeader requestHeader, GpaPaymentRequest paymentRequest, MessageHeader responseHeader, GpaPaymentResponse paymentResponse, ITransactionResultListener listener)
        {
            switch (paymentResponse.Response.Result)
            {
                case Result.Success:
                {
                    TransactionResult transactionResult = BuildTransactionResult(requestHeader, paymentRequest, responseHeader, paymentResponse);
                    LogTransactionResult(transactionResult);
                    NotifySuccessOnNewThread(listener, transactionResult);
                    break;
                }
                case Result.Failure:
                {
                    TransactionFailureResult transactionFailureResult = BuildTransactionFailureResult(requestHeader, paymentRequest, responseHeader, paymentResponse);
                    LogTransactionFailureResult(transactionFailureResult);
                    NotifyFailureOnNewThread(listener, transactionFailureResult);
                    break;
                }
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled PaymentResponse result: '{2}'",
                        responseHeader.POIID, responseHeader.SaleID, paymentResponse.Response.Result);
                    break;
            }
        }

        private static TransactionResult BuildTransactionResult(MessageHeader requestHeader, GpaPaymentRequest paymentRequest, MessageHeader responseHeader, GpaPaymentResponse paymentResponse)
        {
            return TransactionResultCreator.CreateGpa(requestHeader, paymentRequest, responseHeader, paymentResponse);
        }

        private static TransactionFailureResult BuildTransactionFailureResult(MessageHeader requestHeader, GpaPaymentRequest paymentRequest, MessageHeader responseHeader, GpaPaymentResponse paymentResponse)
        {
            return TransactionResultCreator.CreateFailureGpa(requestHeader, paymentRequest, responseHeader, paymentResponse);
        }

        internal static void LogTransactionResult(TransactionResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, {2} transaction success: {3}", result.TerminalId, result.EcrId, result.TransactionType, result);
        }

        internal static void LogTransactionFailureResult(TransactionFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, {2} transaction failure: {3}", result.TerminalId, result.EcrId, result.TransactionType, result);
        }

        /// <summary>
        /// Builds the failure from transaction parameters, an error type and a reason, rather than
        /// from a response, then logs it and notifies the listener like the other failures.
        /// </summary>
        internal static void NotifyFailureResult(TransactionParameters param, string terminalId,
            ITransactionResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var result = TransactionResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogTransactionFailureResult(result);
            NotifyFailureOnNewThread(listener, result);
        }

        /// <summary>
        /// Each notification starts its own thread and is not joined. The caller returns before the
        /// listener runs. An exception thrown by the listener surfaces on that new thread, not in
        /// the caller.
        /// </summary>
        internal static void NotifySuccessOnNewThread(ITransactionResultListener listener,
            TransactionResult transactionResult)
        {
            // A new Thread is a foreground thread by default, so the process keeps running until
            // OnSuccess returns.
            var notificationThread = new Thread(()=>listener.OnSuccess(transactionResult));
            notificationThread.Start();
        }

        internal static void NotifyFailureOnNewThread(ITransactionResultListener listener,
            TransactionFailureResult transactionFailureResult)
        {
            var notificationThread = new Thread(()=>listener.OnFailure(transactionFailureResult));
            notificationThread.Start();
        }
    }
}
