/*
 * Handles a balance inquiry response by building a typed result and passing it to the balance
 * inquiry listener held by the session. Handle first requires a listener, then ends the service
 * dialogue, and only then inspects the response. The response's Result selects whether
 * BalanceInquiryResultCreator builds a success or a failure result. Both kinds are logged and
 * delivered on a new thread. NotifyFailureResult lets callers report a failure built from
 * BalanceInquiryParameters, a terminal id, an error type and a reason, and uses the same logging
 * and thread delivery.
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
    internal static class BalanceInquiryResponseHandler
    {
        /// <summary>
        /// Logger named after this class. It records missing listeners and unknown results as
        /// errors, and every delivered result at Info level.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(BalanceInquiryResponseHandler).ToString());

        public static void Handle(ISession session, MessageHeader requestHeader, BalanceInquiryRequest balanceInquiryRequest, MessageHeader responseHeader, BalanceInquiryResponse balanceInquiryResponse)
        {
            // If no listener is registered, the response cannot be reported. The error is logged,
            // the dialogue is ended, and processing stops here.
            if (!HasBalanceInquiryResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received BalanceInquiryResponse. No BalanceInquiryResultListener available", responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }

            // The listener reference is taken before the dialogue ends. The notification thread
            // later uses this reference, not a fresh lookup on the session.
            IBalanceInquiryResultListener listener = GetBalanceInquiryResultListener(session);
            session.EndServiceDialogue();

            HandleBalanceInquiryResponse(requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse, listener);
        }

        private static bool HasBalanceInquiryResultListener(ISession session)
        {
            return session.HasListener<IBalanceInquiryResultListener>();
        }

        private static IBalanceInquiryResultListener GetBalanceInquiryResultListener(ISession session)
        {
            return session.GetListener<IBalanceInquiryResultListener>();
        }

        private static void HandleBalanceInquiryResponse(MessageHeader requestHeader, BalanceInquiryRequest balanceInquiryRequest, MessageHeader responseHeader, BalanceInquiryResponse balanceInquiryResponse, IBalanceInquiryResultListener listener)
        {
            // Branches on the response's Result. Success and Failure each build, log and deliver a
            // result. Any other value is only logged as an error, with the value quoted, and the
            // listener hears nothing.
            switch (balanceInquiryResponse.Response.Result)
            {
                case Result.Success:
                    // Both the request header and request are passed to the creator along with the
                    // response, so the result draws on both sides of the exchange.
                    BalanceInquiryResult balanceInquiryResult = BuildBalanceInquirySuccessResult(requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse);
                    LogBalanceInquirySuccessResult(balanceInquiryResult);

                    NotifySuccessOnNewThread(listener, balanceInquiryResult);
                    break;
                case Result.Failure:
                    BalanceInquiryFailureResult balanceInquiryFailureResult = BuildBalanceInquiryFailureResult(requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse);
                    LogBalanceInquiryFailureResult(balanceInquiryFailureResult);

                    NotifyFailureOnNewThread(listener, balanceInquiryFailureResult);
                    break;
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled BalanceInquiry result: '{2}'", responseHeader.POIID, responseHeader.SaleID, balanceInquiryResponse.Response.Result);
                    break;
            }
        }

        private static BalanceInquiryResult BuildBalanceInquirySuccessResult(MessageHeader requestHeader, BalanceInquiryRequest balanceInquiryRequest, MessageHeader responseHeader, BalanceInquiryResponse balanceInquiryResponse)
        {
            return BalanceInquiryResultCreator.Create(requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse);
        }

        private static BalanceInquiryFailureResult BuildBalanceInquiryFailureResult(MessageHeader requestHeader, BalanceInquiryRequest balanceInquiryRequest, MessageHeader responseHeader, BalanceInquiryResponse balanceInquiryResponse)
        {
            return BalanceInquiryResultCreator.CreateFailure(requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse);
        }

        private static void LogBalanceInquirySuccessResult(BalanceInquiryResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Balance inquiry success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogBalanceInquiryFailureResult(BalanceInquiryFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Balance inquiry failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// The failure result here comes from the creator's parameter-based overload rather than
        /// from a response. It then goes through the same Info logging and threaded delivery as a
        /// response-based failure.
        /// </summary>
        internal static void NotifyFailureResult(BalanceInquiryParameters param, string terminalId, IBalanceInquiryResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            BalanceInquiryFailureResult balanceInquiryFailureResult = BalanceInquiryResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogBalanceInquiryFailureResult(balanceInquiryFailureResult);

            NotifyFailureOnNewThread(listener, balanceInquiryFailureResult);
        }

        private static void NotifySuccessOnNewThread(IBalanceInquiryResultListener listener, BalanceInquiryResult balanceInquiryResult)
        {
            // Runs the listener on its own new thread, so a slow or blocking listener does not
            // hold up the handler.
            new Thread(() => listener.OnSuccess(balanceInquiryResult)).Start();
        }

        private static void NotifyFailureOnNewThread(IBalanceInquiryResultListener listener, BalanceInquiryFailureResult balanceInquiryFailureResult)
        {
            // Failure results from Handle and from NotifyFailureResult are both delivered here,
            // each on its own thread.
            new Thread(() => listener.OnFailure(balanceInquiryFailureResult)).Start();
        }
    }
}
