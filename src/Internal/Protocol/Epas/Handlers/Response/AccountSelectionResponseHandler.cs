/*
 * Delivers the outcome of an account selection exchange to the listener registered on the
 * EpasSession. Handle checks for the listener, then switches on the response's Result.
 * AccountSelectionResultCreator builds either a success or a failure result, which is logged and
 * then handed to the listener on its own thread. The static NotifyFailureResult lets a caller that
 * holds only the selection parameters raise a failure through the same logging and callback
 * helpers.
 */
using System.Threading;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Account;
using Ixdara.Vim.Internal.ResultCreators;
using NLog;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
    internal class AccountSelectionResponseHandler
    {
        /// <summary>
        /// The logger uses the namespace-qualified type name from Type.ToString. It is static so
        /// that the static members can write to it.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(AccountSelectionResponseHandler).ToString());

        /// <summary>
        /// Consulted only for listener lookup. No result or response is cached in the handler.
        /// </summary>
        private readonly EpasSession session;

        public AccountSelectionResponseHandler(EpasSession epasSession)
        {
            session = epasSession;
        }

        public void Handle(MessageHeader requestHeader, AccountSelectionRequest accountSelectionRequest,
                           MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse)
        {
            // If no IAccountSelectionResultListener is registered, the response is logged and
            // discarded, and no callback is made.
            if (!HasAccountSelectionResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received AccountSelectionResponse. No AccountSelectionResultListener available",
                             responseHeader.POIID, responseHeader.SaleID);
                return;
            }

            var listener = GetAccountSelectionResultListener();
            HandleAccountSelectionResponse(listener, requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse);
        }

        private bool HasAccountSelectionResultListener()
        {
            return session.HasListener<IAccountSelectionResultListener>();
        }

        private IAccountSelectionResultListener GetAccountSelectionResultListener()
        {
            return session.GetListener<IAccountSelectionResultListener>();
        }              

        private void HandleAccountSelectionResponse(IAccountSelectionResultListener listener, 
                                            MessageHeader requestHeader, AccountSelectionRequest accountSelectionRequest,
                                            MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse)
        {
            // Success and Failure each build, log and notify. Any other Result value is only
            // logged as an error, so the listener receives neither OnSuccess nor OnFailure for
            // that request.
            switch (accountSelectionResponse.Response.Result)
            {
                case Result.Success:
                    var successResult = BuildAccountSelectionSuccessResult(requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse);
                    // Logging before notifying keeps a record of the result even when the listener
                    // callback has not run yet or fails.
                    LogAccountSelectionSuccessResult(successResult);
                    NotifySuccessToListenerOnNewThread(listener, successResult);
                    break;

                case Result.Failure:
                    var failureResult = BuildAccountSelectionFailureResult(requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse);
                    LogAccountSelectionFailureResult(failureResult);
                    NotifyFailureToListenerOnNewThread(listener, failureResult);
                    break;

                default:
                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled AccountSelection result:{2}",
                                 responseHeader.POIID,
                                 responseHeader.SaleID,
                                 accountSelectionResponse.Response.Result);
                    break;
            }
        }
        
        private AccountSelectionResult BuildAccountSelectionSuccessResult(MessageHeader requestHeader, AccountSelectionRequest accountSelectionRequest,
                                                                                        MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse)
        {
            // All mapping from request and response transport objects to the API result is
            // delegated to the creator. This method only forwards its arguments.
            return AccountSelectionResultCreator.Create(requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse);
        }

        private AccountSelectionFailureResult BuildAccountSelectionFailureResult(MessageHeader requestHeader, AccountSelectionRequest accountSelectionRequest,
                                                                                        MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse)
        {
            return AccountSelectionResultCreator.CreateFailure(requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse);
        }

        private void LogAccountSelectionSuccessResult(AccountSelectionResult result)
        {
            // The result object itself is formatted into {2} through its ToString.
            logger.Info("TerminalId:{0} EcrId:{1} Account  selection success: {2} ", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Must remain static, because the static NotifyFailureResult calls it.
        /// </summary>
        private static void LogAccountSelectionFailureResult(AccountSelectionFailureResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Account  selection failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Builds the failure from an error type, the original parameters, the terminal id and an
        /// extra reason instead of from a terminal response. No session is involved, so the
        /// listener is passed in by the caller.
        /// </summary>
        internal static void NotifyFailureResult(AccountSelectionParameters param, string terminalId, 
                                                 IAccountSelectionResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            AccountSelectionFailureResult failureResult =
                AccountSelectionResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogAccountSelectionFailureResult(failureResult);
            NotifyFailureToListenerOnNewThread(listener, failureResult);
        }

        private void NotifySuccessToListenerOnNewThread(IAccountSelectionResultListener listener, AccountSelectionResult accountSelectionResult)
        {
            // Each callback gets its own newly started thread, so the protocol side never waits on
            // listener code. Callbacks may overlap or finish out of order.
            Thread t = new Thread(() => listener.OnSuccess(accountSelectionResult));
            t.Start();
        }

        private static void NotifyFailureToListenerOnNewThread(IAccountSelectionResultListener listener, AccountSelectionFailureResult accountSelectionFailureResult)
        {
            // Uses the same threading as the success callback. It is static for the benefit of
            // NotifyFailureResult.
            Thread t = new Thread(() => listener.OnFailure(accountSelectionFailureResult));
            t.Start();
        }
    }
}
