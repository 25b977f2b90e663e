/*
 * Turns an account operation selection response from the terminal into a success or failure result
 * for the registered listener. Handle looks up the listener in the shared EpasSession, switches on
 * the response's Result, builds the result through AccountOperationSelectionResultCreator, logs
 * it, and starts a new thread to call the listener, so Handle returns without waiting. A static
 * entry point reports failures built from the original parameters instead of a response, using the
 * same log-and-notify path.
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
    internal class AccountOperationSelectionResponseHandler
    {
        /// <summary>
        /// Named by the type's full name, because Type.ToString returns the namespace-qualified
        /// name. It is static so the static failure helpers can log as well.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(AccountOperationSelectionResponseHandler).ToString());

        /// <summary>
        /// Used only to look up the result listener. The handler keeps no other per-call state, so
        /// one instance can serve successive responses.
        /// </summary>
        private readonly EpasSession session;

        public AccountOperationSelectionResponseHandler(EpasSession epasSession)
        {
            session = epasSession;
        }

        /// <summary>
        /// Entry point for a matched request/response pair. The request and both headers are passed
        /// through unchanged to the result creator.
        /// </summary>
        public void Handle(MessageHeader requestHeader, AccountOperationSelectionRequest accountOperationSelectionRequest,
                           MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            // Without a registered listener, the response is logged as an error and dropped.
            // Nothing is kept for a listener registered later.
            if (!HasAccountOperationSelectionResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received AccountOperationSelectionResponse. No AccountOperationSelectionResultListener available",
                             responseHeader.POIID, responseHeader.SaleID);
                return;
            }

            var listener = GetAccountOperationSelectionResultListener();
            HandleAccountOperationSelectionResponse(listener, requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
        }

        private bool HasAccountOperationSelectionResultListener()
        {
            return session.HasListener<IAccountOperationSelectionResultListener>();
        }

        private IAccountOperationSelectionResultListener GetAccountOperationSelectionResultListener()
        {
            return session.GetListener<IAccountOperationSelectionResultListener>();
        }              

        private void HandleAccountOperationSelectionResponse(IAccountOperationSelectionResultListener listener, 
                                            MessageHeader requestHeader, AccountOperationSelectionRequest accountOperationSelectionRequest,
                                            MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            // Only Success and Failure reach the listener. Any other Result value falls to the
            // default branch, which logs it and calls neither OnSuccess nor OnFailure, so that
            // request never produces a callback.
            switch (accountOperationSelectionResponse.Response.Result)
            {
                case Result.Success:
                    var successResult = BuildAccountOperationSelectionSuccessResult(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
                    // Logging happens before the thread starts, so the entry is written even if
                    // the listener callback is slow or throws.
                    LogAccountOperationSelectionSuccessResult(successResult);
                    NotifySuccessToListenerOnNewThread(listener, successResult);
                    break;

                case Result.Failure:
                    var failureResult = BuildAccountOperationSelectionFailureResult(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
                    LogAccountOperationSelectionFailureResult(failureResult);
                    NotifyFailureToListenerOnNewThread(listener, failureResult);
                    break;

                default:
                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled AccountOperationSelection result:{2}",
                                 responseHeader.POIID,
                                 responseHeader.SaleID,
                                 accountOperationSelectionResponse.Response.Result);
                    break;
            }
        }
        
        private AccountOperationSelectionResult BuildAccountOperationSelectionSuccessResult(MessageHeader requestHeader, AccountOperationSelectionRequest accountOperationSelectionRequest,
                                                                                        MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            return AccountOperationSelectionResultCreator.Create(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
        }

        private AccountOperationSelectionFailureResult BuildAccountOperationSelectionFailureResult(MessageHeader requestHeader, AccountOperationSelectionRequest accountOperationSelectionRequest,
                                                                                        MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            return AccountOperationSelectionResultCreator.CreateFailure(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
        }

        private void LogAccountOperationSelectionSuccessResult(AccountOperationSelectionResult result)
        {
            // The {2} placeholder is filled from the result's ToString, so the detail on this line
            // depends on how the result type formats itself.
            logger.Info("TerminalId:{0} EcrId:{1} Account operation selection success: {2} ", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Static, unlike the success logger, because the static NotifyFailureResult calls it and
        /// has no instance to call it through.
        /// </summary>
        private static void LogAccountOperationSelectionFailureResult(AccountOperationSelectionFailureResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Account operation selection failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Reports a failure that has no terminal response behind it, building the result from the
        /// caller's parameters, terminal id, error type and reason. Because it is static, it needs
        /// no handler instance or session, and the caller supplies the listener directly.
        /// </summary>
        internal static void NotifyFailureResult(AccountOperationSelectionParameters param, string terminalId, 
                                                 IAccountOperationSelectionResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            AccountOperationSelectionFailureResult failureResult =
                AccountOperationSelectionResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogAccountOperationSelectionFailureResult(failureResult);
            NotifyFailureToListenerOnNewThread(listener, failureResult);
        }

        private void NotifySuccessToListenerOnNewThread(IAccountOperationSelectionResultListener listener, AccountOperationSelectionResult accountOperationSelectionResult)
        {
            // Starts a new foreground thread for each callback. Handle returns at once, callbacks
            // for different responses may run at the same time and in any order, and an exception
            // thrown by the listener surfaces on that thread rather than in Handle.
            Thread t = new Thread(() => listener.OnSuccess(accountOperationSelectionResult));
            t.Start();
        }

        private static void NotifyFailureToListenerOnNewThread(IAccountOperationSelectionResultListener listener, AccountOperationSelectionFailureResult accountOperationSelectionFailureResult)
        {
            // Uses the same threading as the success path. It is static so NotifyFailureResult can
            // reach it.
            Thread t = new Thread(() => listener.OnFailure(accountOperationSelectionFailureResult));
            t.Start();
        }
    }
}
