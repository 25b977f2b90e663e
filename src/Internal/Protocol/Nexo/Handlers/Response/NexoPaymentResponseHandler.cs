/*
 * Delivers Nexo payment responses to the session's ITransactionResultListener as TransactionResult
 * or TransactionFailureResult objects. Handle ends the service dialogue with or without a
 * listener, and the Result code then picks the success or failure path. Each path builds its
 * result through TransactionResultCreator, logs it and calls the listener on a new thread. The
 * logging and threaded notification methods are internal and are also called by
 * NexoReversalResponseHandler, so changing them changes reversal handling too.
 */
namespace Ixdara.Vim.Internal.Protocol.Nexo.Handlers.Response
{
    using System.Threading;
    using Api;
    using Api.Common;
    using Api.Listeners;
    using Api.Parameters;
    using Api.Results;
    using Epas.Json.TransportObjects;
    using Internal.ResultCreators;
    using Json.TransportObjects;
    using NLog;

    internal static class NexoPaymentResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(NexoPaymentResponseHandler).ToString());

        public static void Handle(ISession session, MessageHeader requestHeader, NexoPaymentRequest paymentRequest, MessageHeader responseHeader, NexoPaymentResponse paymentResponse)
        {
            // Without a listener the response is logged as an error with the header's POIID and
            // SaleID, and the dialogue is ended before returning.
            if (!HasTransactionResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received PaymentResponse. No TransactionResultListener available", responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }

            // The listener is taken from the session before the dialogue is ended, then used for
            // the callback afterwards.
            var transactionResultListener = GetTransactionResultListener(session);
            session.EndServiceDialogue();
            HandlePaymentResponse(requestHeader, paymentRequest, responseHeader, paymentResponse, transactionResultListener);
        }

        private static bool HasTransactionResultListener(ISession session)
        {
            return session.HasListener<ITransactionResultListener>();
        }

        private static ITransactionResultListener GetTransactionResultListener(ISession session)
        {
            return session.GetListener<ITransactionResultListener>();
        }

        private static void HandlePaymentResponse(MessageHeader requestHeader, NexoPaymentRequest paymentRequest, MessageHeader responseHeader, NexoPaymentResponse paymentResponse, ITransactionResultListener listener)
        {
            // Only Success and Failure produce a callback; any other Result value is logged and
            // the listener is not notified.
            switch (paymentResponse.Response.Result)
            {
                case Result.Success:
                    var transactionResult = BuildTransactionResult(requestHeader, paymentRequest, responseHeader, paymentResponse);
                    LogTransactionResult(transactionResult);
                    NotifySuccessOnNewThread(listener, transactionResult);
                    break;
                case Result.Failure:
                    var transactionFailureResult = BuildTransactionFailureResult(requestHeader, paymentRequest, responseHeader, paymentResponse);
                    LogTransactionFailureResult(transactionFailureResult);
                    NotifyFailureOnNewThread(listener, transactionFailureResult);
                    break;
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled PaymentResponse result: '{2}'", responseHeader.POIID, responseHeader.SaleID, paymentResponse.Response.Result);
                    break;
            }
        }

        private static TransactionResult BuildTransactionResult(MessageHeader requestHeader, NexoPaymentRequest paymentRequest, MessageHeader responseHeader, NexoPaymentResponse paymentResponse)
        {
            return TransactionResultCreator.CreateNexo(requestHeader, paymentRequest, responseHeader, paymentResponse);
        }

        private static TransactionFailureResult BuildTransactionFailureResult(MessageHeader requestHeader, NexoPaymentRequest paymentRequest, MessageHeader responseHeader, NexoPaymentResponse paymentResponse)
        {
            return TransactionResultCreator.CreateFailureNexo(requestHeader, paymentRequest, responseHeader, paymentResponse);
        }

        internal static void LogTransactionResult(TransactionResult result)
        {
            // This entry is written for reversals as well as payments, so the result's
            // TransactionType is what tells them apart in the log.
            logger.Info("TerminalId: {0}, EcrId: {1}, {2} transaction success: {3}", result.TerminalId, result.EcrId, result.TransactionType, result);
        }

        internal static void LogTransactionFailureResult(TransactionFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, {2} transaction failure: {3}", result.TerminalId, result.EcrId, result.TransactionType, result);
        }

        /// <summary>
        /// Creates the failure from the transaction parameters, terminal id, error type and reason
        /// instead of a response, then logs and delivers it the same way as a failure response; no
        /// session dialogue is ended here.
        /// </summary>
        internal static void NotifyFailureResult(TransactionParameters param, string terminalId, ITransactionResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var transactionFailureResult = TransactionResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogTransactionFailureResult(transactionFailureResult);
            NotifyFailureOnNewThread(listener, transactionFailureResult);
        }

        /// <summary>
        /// One new foreground thread per callback, so the caller returns without waiting for
        /// OnSuccess and an exception from the listener surfaces on that thread.
        /// </summary>
        internal static void NotifySuccessOnNewThread(ITransactionResultListener listener, TransactionResult transactionResult)
        {
            var thread = new Thread(() =>
            {
                listener.OnSuccess(transactionResult);
            });
            thread.Start();
        }

        /// <summary>
        /// Same threading as the success path, carrying only the OnFailure call.
        /// </summary>
        internal static void NotifyFailureOnNewThread(ITransactionResultListener listener, TransactionFailureResult transactionFailureResult)
        {
            var thread = new Thread(() =>
            {
                listener.OnFailure(transactionFailureResult);
            });
            thread.Start();
        }
    }
}
