/*
 * Turns a received payment response into a success or failure call on the session's
 * ITransactionResultListener. Handle checks for the listener, takes it, ends the service dialogue,
 * and passes the response to HandlePaymentResponse. That method switches on the Result and builds
 * the result with TransactionResultCreator. The logging and new-thread notification methods are
 * internal because EpasReversalResponseHandler reuses them, so payment and reversal outcomes share
 * one log format and one delivery path.
 */
using System.Threading;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
	internal static class EpasPaymentResponseHandler
	{
		#region Fields

		/// <summary>
		/// Also writes the log lines for reversals, since those go through LogTransactionResult and
		/// LogTransactionFailureResult here.
		/// </summary>
		private static readonly Logger logger = LogManager.GetLogger(typeof(EpasPaymentResponseHandler).ToString());

		#endregion

		#region Methods

		public static void Handle(ISession session, MessageHeader requestHeader, EpasPaymentRequest paymentRequest, MessageHeader responseHeader, EpasPaymentResponse paymentResponse)
        {
            // With no transaction listener, the response is logged and discarded; the dialogue is
            // ended on this path too.
            if (!HasTransactionResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received PaymentResponse. No TransactionResultListener available", responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }

            // The listener is fetched before EndServiceDialogue and then passed on explicitly, so
            // HandlePaymentResponse never reads the session.
            ITransactionResultListener transactionResultListener = GetTransactionResultListener(session);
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

	    private static void HandlePaymentResponse(MessageHeader requestHeader, EpasPaymentRequest paymentRequest, MessageHeader responseHeader, EpasPaymentResponse paymentResponse, ITransactionResultListener listener)
        {
            // Only Success and Failure reach the listener; any other Result is logged as an error
            // and the listener is never notified.
            switch (paymentResponse.Response.Result)
            {
                case Result.Success:
                    TransactionResult transactionResult = BuildTransactionResult(requestHeader, paymentRequest, responseHeader, paymentResponse);
                    LogTransactionResult(transactionResult);
                    NotifySuccessOnNewThread(listener, transactionResult);
                    break;

                case Result.Failure:
                    TransactionFailureResult transactionFailureResult = BuildTransactionFailureResult(requestHeader, paymentRequest, responseHeader, paymentResponse);
                    LogTransactionFailureResult(transactionFailureResult);
                    NotifyFailureOnNewThread(listener, transactionFailureResult);
                    break;

                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled PaymentResponse result: '{2}'", responseHeader.POIID, responseHeader.SaleID, paymentResponse.Response.Result);
                    break;
            }
        }

	    private static TransactionResult BuildTransactionResult(MessageHeader requestHeader, EpasPaymentRequest paymentRequest, MessageHeader responseHeader, EpasPaymentResponse paymentResponse)
	    {
	        return TransactionResultCreator.CreateEpas(requestHeader, paymentRequest, responseHeader, paymentResponse);
	    }

	    private static TransactionFailureResult BuildTransactionFailureResult(MessageHeader requestHeader, EpasPaymentRequest paymentRequest, MessageHeader responseHeader, EpasPaymentResponse paymentResponse)
	    {
	        return TransactionResultCreator.CreateFailureEpas(requestHeader, paymentRequest, responseHeader, paymentResponse);
	    }

	    internal static void LogTransactionResult(TransactionResult result)
		{
			// The message includes the result's transaction type, because reversals log through
			// this same method.
			logger.Info("TerminalId: {0}, EcrId: {1}, {2} transaction success: {3}", result.TerminalId, result.EcrId, result.TransactionType, result);
		}

		internal static void LogTransactionFailureResult(TransactionFailureResult result)
		{
			logger.Info("TerminalId: {0}, EcrId: {1}, {2} transaction failure: {3}", result.TerminalId, result.EcrId, result.TransactionType, result);
		}

		/// <summary>
		/// Builds a transaction failure from the API parameters, terminal id, error type and reason
		/// text, with no response message involved. It then logs and delivers it like any other
		/// failure.
		/// </summary>
		internal static void NotifyFailureResult(Api.Parameters.TransactionParameters param, string terminalId, ITransactionResultListener listener, FailureErrorType errorType, string additionalReason)
		{
		    TransactionFailureResult transactionFailureResult = TransactionResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
			LogTransactionFailureResult(transactionFailureResult);
			NotifyFailureOnNewThread(listener, transactionFailureResult);
		}

		internal static void NotifySuccessOnNewThread(ITransactionResultListener listener, TransactionResult transactionResult)
		{
			// Each call starts its own thread and returns at once; callbacks from separate calls
			// have no defined order relative to each other.
			new System.Threading.Thread(() => listener.OnSuccess(transactionResult)).Start();
		}

		internal static void NotifyFailureOnNewThread(ITransactionResultListener listener, TransactionFailureResult transactionFailureResult)
		{
			new System.Threading.Thread(() => listener.OnFailure(transactionFailureResult)).Start();
		}

		#endregion
	}
}
