/*
 * Hands the result of a balance inquiry to the IBalanceInquiryResultListener registered on the
 * EpasSession. Handle verifies that the listener exists, and the Result in the response then
 * selects success or failure. BalanceInquiryResultCreator builds the matching result object, which
 * is logged and then delivered from a newly started thread so the caller of Handle is not blocked.
 * The static NotifyFailureResult builds a failure from BalanceInquiryParameters and reuses the
 * same failure logging and callback helpers.
 */
using System.Threading;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.BalanceInquiry;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.BalanceInquiry;
using Ixdara.Vim.Internal.ResultCreators;
using NLog;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
    internal class BalanceInquiryResponseHandler
    {
        /// <summary>
        /// Named by the namespace-qualified type name that Type.ToString returns. It is static
        /// because the static helpers log too.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(BalanceInquiryResponseHandler).ToString());

        /// <summary>
        /// Only used for the listener check and lookup. The handler holds no other per-request
        /// state.
        /// </summary>
        private readonly EpasSession session;

        public BalanceInquiryResponseHandler(EpasSession epasSession)
        {
            session = epasSession;
        }

        public void Handle(MessageHeader requestHeader, BalanceInquiryRequest balanceInquiryRequest,
                           MessageHeader responseHeader, BalanceInquiryResponse balanceInquiryResponse)
        {
            // With no listener registered, the response is logged as an error and dropped, and no
            // callback is made later.
            if (!HasBalanceInquiryResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received BalanceInquiryResponse. No BalanceInquiryResultListener available",
                             responseHeader.POIID, responseHeader.SaleID);
                return;
            }

            var listener = GetBalanceInquiryResultListener();
            HandleBalanceInquiryResponse(listener, requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse);
        }

        private bool HasBalanceInquiryResultListener()
        {
            return session.HasListener<IBalanceInquiryResultListener>();
        }

        private IBalanceInquiryResultListener GetBalanceInquiryResultListener()
        {
            return session.GetListener<IBalanceInquiryResultListener>();
        }              

        private void HandleBalanceInquiryResponse(IBalanceInquiryResultListener listener, 
                                            MessageHeader requestHeader, BalanceInquiryRequest balanceInquiryRequest,
                                            MessageHeader responseHeader, BalanceInquiryResponse balanceInquiryResponse)
        {
            // Success and Failure are the only values that notify the listener. Anything else is
            // logged in the default branch, so the inquiry ends without OnSuccess or OnFailure
            // being called.
            switch (balanceInquiryResponse.Response.Result)
            {
                case Result.Success:
                    var successResult = BuildBalanceInquirySuccessResult(requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse);
                    // Logged before the callback thread starts, so the result is recorded even if
                    // the listener is slow or throws.
                    LogBalanceInquirySuccessResult(successResult);
                    NotifySuccessToListenerOnNewThread(listener, successResult);
                    break;

                case Result.Failure:
                    var failureResult = BuildBalanceInquiryFailureResult(requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse);
                    LogBalanceInquiryFailureResult(failureResult);
                    NotifyFailureToListenerOnNewThread(listener, failureResult);
                    break;

                default:
                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled BalanceInquiry result:{2}",
                                 responseHeader.POIID,
                                 responseHeader.SaleID,
                                 balanceInquiryResponse.Response.Result);
                    break;
            }
        }
        
        private BalanceInquiryResult BuildBalanceInquirySuccessResult(MessageHeader requestHeader, BalanceInquiryRequest balanceInquiryRequest,
                                                                                        MessageHeader responseHeader, BalanceInquiryResponse balanceInquiryResponse)
        {
            // The creator does all mapping from the inquiry request and response, and this wrapper
            // adds nothing to it.
            return BalanceInquiryResultCreator.Create(requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse);
        }

        private BalanceInquiryFailureResult BuildBalanceInquiryFailureResult(MessageHeader requestHeader, BalanceInquiryRequest balanceInquiryRequest,
                                                                                        MessageHeader responseHeader, BalanceInquiryResponse balanceInquiryResponse)
        {
            return BalanceInquiryResultCreator.CreateFailure(requestHeader, balanceInquiryRequest, responseHeader, balanceInquiryResponse);
        }

        private void LogBalanceInquirySuccessResult(BalanceInquiryResult result)
        {
            // The result's ToString provides the text for {2}.
            logger.Info("TerminalId:{0} EcrId:{1} Balance inquiry success: {2} ", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Static because NotifyFailureResult, which has no instance, calls it.
        /// </summary>
        private static void LogBalanceInquiryFailureResult(BalanceInquiryFailureResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Balance inquiry failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Used when a failure must be reported without a terminal response. The result comes from
        /// the parameters, terminal id, error type and reason, and the listener is supplied by the
        /// caller rather than looked up in the session.
        /// </summary>
        internal static void NotifyFailureResult(BalanceInquiryParameters param, string terminalId, 
                                                 IBalanceInquiryResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            BalanceInquiryFailureResult failureResult =
                BalanceInquiryResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogBalanceInquiryFailureResult(failureResult);
            NotifyFailureToListenerOnNewThread(listener, failureResult);
        }

        private void NotifySuccessToListenerOnNewThread(IBalanceInquiryResultListener listener, BalanceInquiryResult balanceInquiryResult)
        {
            // A new foreground thread per callback lets Handle return immediately. Callbacks for
            // separate responses may run concurrently and in any order, and a listener exception
            // surfaces on that thread.
            Thread t = new Thread(() => listener.OnSuccess(balanceInquiryResult));
            t.Start();
        }

        private static void NotifyFailureToListenerOnNewThread(IBalanceInquiryResultListener listener, BalanceInquiryFailureResult balanceInquiryFailureResult)
        {
            // Uses the same threading as the success callback. It is static so that
            // NotifyFailureResult can call it.
            Thread t = new Thread(() => listener.OnFailure(balanceInquiryFailureResult));
            t.Start();
        }
    }
}
