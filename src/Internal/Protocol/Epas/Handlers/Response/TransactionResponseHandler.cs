/*
 * Turns payment and reversal responses from the terminal into results for the
 * ITransactionResultListener registered on the session. The two Handle overloads share one flow:
 * check that a listener exists, then branch on the response's Result. They build a
 * TransactionResult on Success or a TransactionFailureResult on Failure, through method overloads
 * chosen by the request and response types. Payments and reversals therefore reach the same
 * OnSuccess and OnFailure callbacks, with a TransactionType on the result that the log lines also
 * record. Every notification runs on a newly started thread, so Handle returns without waiting for
 * the listener.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
    using Api.Common;
    using Api.Listeners;
    using Api.Parameters;
    using Api.Results;
    using Internal.Protocol.Epas.Json.TransportObjects.Common;
    using Internal.Protocol.Epas.Json.TransportObjects.Request;
    using Internal.Protocol.Epas.Json.TransportObjects.Request.Payment;
    using Internal.Protocol.Epas.Json.TransportObjects.Response;
    using Internal.Protocol.Epas.Json.TransportObjects.Response.Payment;
    using Internal.ResultCreators;
    using NLog;

    internal class TransactionResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(TransactionResponseHandler).ToString());

        /// <summary>
        /// Consulted only for the listener, and no session state is changed by this handler.
        /// </summary>
        private readonly EpasSession session;

        public TransactionResponseHandler(EpasSession epasSession)
        {
            this.session = epasSession;
        }

        /// <summary>
        /// Entry point for payment responses. Without a listener the response is logged as an error
        /// and dropped.
        /// </summary>
        public void Handle(MessageHeader requestHeader, PaymentRequest paymentRequest, MessageHeader responseHeader, PaymentResponse paymentResponse)
        {
            if (!this.HasTransactionResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received PaymentResponse. No TransactionResultListener available", responseHeader.POIID, responseHeader.SaleID);

                return;
            }

            var listener = this.GetTransactionResultListener();

            this.HandlePaymentResponse(listener, requestHeader, paymentRequest, responseHeader, paymentResponse);
        }

        /// <summary>
        /// Reversal counterpart of the payment Handle. Overload resolution selects this method when
        /// the request and response are reversal types.
        /// </summary>
        public void Handle(MessageHeader requestHeader, ReversalRequest reversalRequest, MessageHeader responseHeader, ReversalResponse reversalResponse)
        {
            if (!this.HasTransactionResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received ReversalResponse. No TransactionResultListener available", responseHeader.POIID, responseHeader.SaleID);

                return;
            }

            var listener = this.GetTransactionResultListener();

            this.HandleReversalResponse(listener, requestHeader, reversalRequest, responseHeader, reversalResponse);
        }

        private bool HasTransactionResultListener()
        {
            return this.session.HasListener<ITransactionResultListener>();
        }

        private ITransactionResultListener GetTransactionResultListener()
        {
            return this.session.GetListener<ITransactionResultListener>();
        }

        private void HandlePaymentResponse(ITransactionResultListener listener, MessageHeader requestHeader, PaymentRequest paymentRequest, MessageHeader responseHeader, PaymentResponse paymentResponse)
        {
            // Only the Result field chooses the branch. The whole request, the response and both
            // headers go to the creator.
            var responseResult = paymentResponse.Response.Result;

            switch (responseResult)
            {
                case Result.Success:

                    var result = this.BuildTransactionResult(requestHeader, paymentRequest, responseHeader, paymentResponse);

                    this.LogTransactionResult(result);

                    // Logged first and then handed to a new thread, so the log entry is written
                    // before the listener is started.
                    NotifySuccessToListenerOnNewThread(listener, result);

                    break;
                case Result.Failure:
                    var failureResult = this.BuildTransactionFailureResult(requestHeader, paymentRequest, responseHeader, paymentResponse);

                    LogTransactionFailureResult(failureResult);

                    NotifyFailureToListenerOnNewThread(listener, failureResult);

                    break;
                // Other result values are logged as errors and no callback is made, so the
                // listener hears nothing about this payment.
                default:

                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled PaymentResponse result:{2}", responseHeader.POIID, responseHeader.SaleID, paymentResponse.Response.Result);

                    break;
            }
        }

        private void HandleReversalResponse(ITransactionResultListener listener, MessageHeader requestHeader, ReversalRequest reversalRequest, MessageHeader responseHeader, ReversalResponse reversalResponse)
        {
            var responseResult = reversalResponse.Response.Result;

            switch (responseResult)
            {
                case Result.Success:

                    // Resolves to the reversal overload of BuildTransactionResult because
                    // reversalRequest and reversalResponse have reversal types.
                    var result = this.BuildTransactionResult(requestHeader, reversalRequest, responseHeader, reversalResponse);

                    this.LogTransactionResult(result);

                    NotifySuccessToListenerOnNewThread(listener, result);

                    break;
                case Result.Failure:
                    var failureResult = this.BuildTransactionFailureResult(requestHeader, reversalRequest, responseHeader, reversalResponse);

                    LogTransactionFailureResult(failureResult);

                    NotifyFailureToListenerOnNewThread(listener, failureResult);

                    break;
                // As with payments, an unrecognised result reaches only the log, not the listener.
                default:

                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled ReversalResponse result:{2}", responseHeader.POIID, responseHeader.SaleID, reversalResponse.Response.Result);

                    break;
            }
        }

        private void LogTransactionResult(TransactionResult result)
        {
            // The TransactionType in the message tells payment and reversal entries apart in the
            // shared log format.
            logger.Info("TerminalId:{0} EcrId:{1} {2} transaction success: {3}", result.TerminalId, result.EcrId, result.TransactionType, result);
        }

        private static void LogTransactionFailureResult(TransactionFailureResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} {2} transaction failure: {3}", result.TerminalId, result.EcrId, result.TransactionType, result);
        }

        private TransactionResult BuildTransactionResult(MessageHeader requestHeader, PaymentRequest paymentRequest, MessageHeader responseHeader, PaymentResponse paymentResponse)
        {
            return TransactionResultCreator.Create(requestHeader, paymentRequest, responseHeader, paymentResponse);
        }

        private TransactionFailureResult BuildTransactionFailureResult(MessageHeader requestHeader, PaymentRequest paymentRequest, MessageHeader responseHeader, PaymentResponse paymentResponse)
        {
            return TransactionResultCreator.CreateFailure(requestHeader, paymentRequest, responseHeader, paymentResponse);
        }

        private TransactionResult BuildTransactionResult(MessageHeader requestHeader, ReversalRequest reversalRequest, MessageHeader responseHeader, ReversalResponse reversalResponse)
        {
            return TransactionResultCreator.Create(requestHeader, reversalRequest, responseHeader, reversalResponse);
        }

        private TransactionFailureResult BuildTransactionFailureResult(MessageHeader requestHeader, ReversalRequest reversalRequest, MessageHeader responseHeader, ReversalResponse reversalResponse)
        {
            return TransactionResultCreator.CreateFailure(requestHeader, reversalRequest, responseHeader, reversalResponse);
        }

        /// <summary>
        /// Static route for failures that have no payment or reversal response. The failure is
        /// built from the error type, the TransactionParameters, the terminal id and the extra
        /// reason text, and it is delivered on a new thread like the others.
        /// </summary>
        internal static void NotifyFailureResult(TransactionParameters param, string terminalId, ITransactionResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var transactionFailureResult = TransactionResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);

            LogTransactionFailureResult(transactionFailureResult);

            NotifyFailureToListenerOnNewThread(listener, transactionFailureResult);
        }

        private void NotifySuccessToListenerOnNewThread(ITransactionResultListener listener, TransactionResult transactionResult)
        {
            // Thread is fully qualified because this file has no using for System.Threading. Each
            // call starts its own thread, and exceptions from OnSuccess are raised there, not in
            // Handle's caller.
            new System.Threading.Thread(() => listener.OnSuccess(transactionResult)).Start();
        }

        private static void NotifyFailureToListenerOnNewThread(ITransactionResultListener listener, TransactionFailureResult transactionFailureResult)
        {
            new System.Threading.Thread(() => listener.OnFailure(transactionFailureResult)).Start();
        }
    }
}
