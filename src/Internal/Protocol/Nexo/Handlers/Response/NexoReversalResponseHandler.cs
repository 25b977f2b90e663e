/*
 * Handles a Nexo reversal response much like a payment response. The session's
 * ITransactionResultListener is looked up, the service dialogue is ended, and the Result code
 * chooses between a success and a failure result built by TransactionResultCreator. Logging and
 * delivery go through NexoPaymentResponseHandler, so reversal outcomes reach the same listener
 * through the same OnSuccess and OnFailure calls and new-thread dispatch as payments.
 */
namespace Ixdara.Vim.Internal.Protocol.Nexo.Handlers.Response
{
    using NLog;
    using Ixdara.Vim.Api;
    using Ixdara.Vim.Api.Listeners;
    using Ixdara.Vim.Api.Results;
    using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
    using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
    using Ixdara.Vim.Internal.ResultCreators;

    internal static class NexoReversalResponseHandler
    {
        /// <summary>
        /// This logger records only the missing-listener and unhandled-result errors; success and
        /// failure entries are written by NexoPaymentResponseHandler's logger.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(NexoReversalResponseHandler).ToString());

        public static void Handle(ISession session, MessageHeader requestHeader, NexoReversalRequest reversalRequest, MessageHeader responseHeader, NexoReversalResponse reversalResponse)
        {
            // A reversal needs the same listener type as a payment; without one, the response is
            // only logged and the dialogue is still ended.
            if (!HasTransactionResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received ReversalResponse. No TransactionResultListener available", responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }

            // The listener is captured before the dialogue is ended, as in the other Nexo response
            // handlers.
            var transactionResultListener = GetTransactionResultListener(session);
            session.EndServiceDialogue();
            HandleReversalResponse(requestHeader, reversalRequest, responseHeader, reversalResponse, transactionResultListener);
        }

        private static bool HasTransactionResultListener(ISession session)
        {
            return session.HasListener<ITransactionResultListener>();
        }

        private static ITransactionResultListener GetTransactionResultListener(ISession session)
        {
            return session.GetListener<ITransactionResultListener>();
        }

        private static void HandleReversalResponse(MessageHeader requestHeader, NexoReversalRequest reversalRequest, MessageHeader responseHeader, NexoReversalResponse reversalResponse, ITransactionResultListener listener)
        {
            // Any Result other than Success or Failure is logged here and no callback is made.
            switch (reversalResponse.Response.Result)
            {
                case Result.Success:
                    var transactionResult = BuildTransactionResult(requestHeader, reversalRequest, responseHeader, reversalResponse);
                    // The shared log message includes TransactionType, which is what distinguishes
                    // this reversal entry from a payment entry.
                    NexoPaymentResponseHandler.LogTransactionResult(transactionResult);
                    NexoPaymentResponseHandler.NotifySuccessOnNewThread(listener, transactionResult);
                    break;
                case Result.Failure:
                    var transactionFailureResult = BuildTransactionFailureResult(requestHeader, reversalRequest, responseHeader, reversalResponse);
                    NexoPaymentResponseHandler.LogTransactionFailureResult(transactionFailureResult);
                    NexoPaymentResponseHandler.NotifyFailureOnNewThread(listener, transactionFailureResult);
                    break;
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled ReversalResponse result: '{2}'", responseHeader.POIID, responseHeader.SaleID, reversalResponse.Response.Result);
                    break;
            }
        }

        private static TransactionResult BuildTransactionResult(MessageHeader requestHeader, NexoReversalRequest reversalRequest, MessageHeader responseHeader, NexoReversalResponse reversalResponse)
        {
            // The overload taking the reversal request and response is picked by argument type,
            // and it returns the same TransactionResult type a payment produces, which lets the
            // payment handler's methods take it.
            return TransactionResultCreator.CreateNexo(requestHeader, reversalRequest, responseHeader, reversalResponse);
        }

        private static TransactionFailureResult BuildTransactionFailureResult(MessageHeader requestHeader, NexoReversalRequest reversalRequest, MessageHeader responseHeader, NexoReversalResponse reversalResponse)
        {
            return TransactionResultCreator.CreateFailureNexo(requestHeader, reversalRequest, responseHeader, reversalResponse);
        }
    }
}
