/*
 * Turns an account selection response from the terminal into a result object and delivers it to
 * the listener registered on the session. Handle is the entry point: it checks for a listener,
 * ends the service dialogue, then branches on the response's Result to build, log and deliver a
 * success or failure result through AccountSelectionResultCreator. NotifyFailureResult is a second
 * path that builds a failure from the request parameters rather than from a response. Each
 * listener callback runs on its own new thread, so callers of Handle and NotifyFailureResult do
 * not wait for the listener.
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
    internal static class AccountSelectionResponseHandler
    {
        /// <summary>
        /// Shared by every method here and named after the class's full type name. The error
        /// messages take TerminalId from the response header's POIID and EcrId from its SaleID.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(AccountSelectionResponseHandler).ToString());

        public static void Handle(ISession session, MessageHeader requestHeader, AccountSelectionRequest accountSelectionRequest, MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse)
        {
            // With no listener there is nowhere to send the result. The error is logged, the
            // dialogue is still ended, and the response is dropped without being examined.
            if (!HasAccountSelectionResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received AccountSelectionResponse. No AccountSelectionResultListener available", responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }

            // The listener is fetched and the dialogue ended before the response is examined. So
            // the dialogue is ended even if building or logging the result throws later.
            IAccountSelectionResultListener listener = GetAccountSelectionResultListener(session);
            session.EndServiceDialogue();

            HandleAccountSelectionResponse(requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse, listener);
        }

        private static bool HasAccountSelectionResultListener(ISession session)
        {
            return session.HasListener<IAccountSelectionResultListener>();
        }

        private static IAccountSelectionResultListener GetAccountSelectionResultListener(ISession session)
        {
            return session.GetListener<IAccountSelectionResultListener>();
        }

        private static void HandleAccountSelectionResponse(MessageHeader requestHeader, AccountSelectionRequest accountSelectionRequest, MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse, IAccountSelectionResultListener listener)
        {
            // Only Success and Failure reach the listener. Any other Result value is logged as an
            // error and the listener is never called, although the dialogue has already been ended
            // by Handle.
            switch (accountSelectionResponse.Response.Result)
            {
                case Result.Success:
                    AccountSelectionResult accountSelectionResult = BuildAccountSelectionSuccessResult(requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse);
                    LogAccountSelectionSuccessResult(accountSelectionResult);

                    // The success result is logged at Info level before delivery, so the log entry
                    // exists even if the listener's thread fails.
                    NotifySuccessOnNewThread(listener, accountSelectionResult);
                    break;
                case Result.Failure:
                    AccountSelectionFailureResult accountSelectionFailureResult = BuildAccountSelectionFailureResult(requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse);
                    LogAccountSelectionFailureResult(accountSelectionFailureResult);

                    NotifyFailureOnNewThread(listener, accountSelectionFailureResult);
                    break;
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled AccountSelection result: '{2}'", responseHeader.POIID, responseHeader.SaleID, accountSelectionResponse.Response.Result);
                    break;
            }
        }

        private static AccountSelectionResult BuildAccountSelectionSuccessResult(MessageHeader requestHeader, AccountSelectionRequest accountSelectionRequest, MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse)
        {
            return AccountSelectionResultCreator.Create(requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse);
        }

        private static AccountSelectionFailureResult BuildAccountSelectionFailureResult(MessageHeader requestHeader, AccountSelectionRequest accountSelectionRequest, MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse)
        {
            return AccountSelectionResultCreator.CreateFailure(requestHeader, accountSelectionRequest, responseHeader, accountSelectionResponse);
        }

        private static void LogAccountSelectionSuccessResult(AccountSelectionResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Account  selection success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogAccountSelectionFailureResult(AccountSelectionFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Account  selection failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Failure path that needs no response: the result is built from the caller's parameters,
        /// terminal id, error type and extra reason. No session is used here, and the listener is
        /// passed in rather than looked up.
        /// </summary>
        internal static void NotifyFailureResult(AccountSelectionParameters param, string terminalId, IAccountSelectionResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            AccountSelectionFailureResult accountSelectionFailureResult = AccountSelectionResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogAccountSelectionFailureResult(accountSelectionFailureResult);

            NotifyFailureOnNewThread(listener, accountSelectionFailureResult);
        }

        private static void NotifySuccessOnNewThread(IAccountSelectionResultListener listener, AccountSelectionResult accountSelectionResult)
        {
            // Each callback gets a new thread, which is a foreground thread by default. An
            // exception thrown by the listener is raised on that thread, not in the handler method
            // that started it.
            new Thread(() => listener.OnSuccess(accountSelectionResult)).Start();
        }

        private static void NotifyFailureOnNewThread(IAccountSelectionResultListener listener, AccountSelectionFailureResult accountSelectionFailureResult)
        {
            // Same pattern as the success notifier. Both failure sources, a parsed response and
            // NotifyFailureResult, end up here.
            new Thread(() => listener.OnFailure(accountSelectionFailureResult)).Start();
        }
    }
}
