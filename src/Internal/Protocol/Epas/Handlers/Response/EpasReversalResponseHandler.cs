/*
 * Turns a received reversal response into a success or failure call on the session's
 * ITransactionResultListener, the same listener that payments use. Handle checks for the listener,
 * takes it, ends the service dialogue, and then switches on the response's Result. Results are
 * built by TransactionResultCreator from the reversal request and response, while logging and
 * new-thread delivery go through EpasPaymentResponseHandler. A reversal therefore reaches the
 * listener as a TransactionResult or TransactionFailureResult, just like a payment.
 */
using NLog;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
    internal static class EpasReversalResponseHandler
    {
        #region Fields

        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasReversalResponseHandler).ToString());

        #endregion

        #region Methods

        public static void Handle(ISession session, MessageHeader requestHeader, EpasReversalRequest reversalRequest, MessageHeader responseHeader, EpasReversalResponse reversalResponse)
        {
            // A missing listener drops the response after logging; the dialogue is ended here as
            // well.
            if (!HasTransactionResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received ReversalResponse. No TransactionResultListener available", responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }

            ITransactionResultListener transactionResultListener = GetTransactionResultListener(session);
            // The dialogue ends before the outcome is examined, so an unrecognised Result below
            // leaves it ended without any notification.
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

        private static void HandleReversalResponse(MessageHeader requestHeader, EpasReversalRequest reversalRequest, MessageHeader responseHeader, EpasReversalResponse reversalResponse, ITransactionResultListener listener)
        {
            // Only Success and Failure are delivered; anything else is logged by this class's own
            // logger rather than the payment handler's.
            switch (reversalResponse.Response.Result)
            {
                case Result.Success:
                    TransactionResult transactionResult = BuildTransactionResult(requestHeader, reversalRequest, responseHeader, reversalResponse);
                    // Logged through the payment handler, so the entry appears under that class's
                    // logger, with the transaction type in the message.
                    EpasPaymentResponseHandler.LogTransactionResult(transactionResult);
                    EpasPaymentResponseHandler.NotifySuccessOnNewThread(listener, transactionResult);
                    break;

                case Result.Failure:
                    TransactionFailureResult transactionFailureResult = BuildTransactionFailureResult(requestHeader, reversalRequest, responseHeader, reversalResponse);
                    EpasPaymentResponseHandler.LogTransactionFailureResult(transactionFailureResult);
                    EpasPaymentResponseHandler.NotifyFailureOnNewThread(listener, transactionFailureResult);
                    break;

                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled ReversalResponse result: '{2}'", responseHeader.POIID, responseHeader.SaleID, reversalResponse.Response.Result);
                    break;
            }
        }

        private static TransactionResult BuildTransactionResult(MessageHeader requestHeader, EpasReversalRequest reversalRequest, MessageHeader responseHeader, EpasReversalResponse reversalResponse)
        {
            // Same creator method name as for payments, with overloads that take the reversal
            // request and response types.
            return TransactionResultCreator.CreateEpas(requestHeader, reversalRequest, responseHeader, reversalResponse);
        }

        private static TransactionFailureResult BuildTransactionFailureResult(MessageHeader requestHeader, EpasReversalRequest reversalRequest, MessageHeader responseHeader, EpasReversalResponse reversalResponse)
        {
            return TransactionResultCreator.CreateFailureEpas(requestHeader, reversalRequest, responseHeader, reversalResponse);
        }

        #endregion
    }
}
