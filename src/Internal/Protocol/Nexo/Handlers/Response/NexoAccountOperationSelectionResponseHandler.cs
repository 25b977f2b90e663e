/*
 * Turns a Nexo account operation selection response into a result for the
 * IAccountOperationSelectionResultListener registered on the session. Handle checks for that
 * listener and ends the session's service dialogue, and HandleAccountOperationSelectionResponse
 * then switches on the response's Result code. Success and failure each build a result through
 * AccountOperationSelectionResultCreator, log it at Info level and hand it to the listener on a
 * newly started thread. NotifyFailureResult offers the same log-and-notify path for a failure
 * built from request parameters instead of a received response.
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

    internal static class NexoAccountOperationSelectionResponseHandler
    {
        /// <summary>
        /// The logger is named after the class's full type name, which keeps this handler's entries
        /// apart from the other Nexo response handlers.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(NexoAccountOperationSelectionResponseHandler).ToString());

        public static void Handle(ISession session, MessageHeader requestHeader, NexoAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            // With no listener there is nothing to deliver to, so the response is only logged with
            // the terminal (POIID) and ECR (SaleID) ids from the response header, and the dialogue
            // is still ended before returning; both paths end it exactly once.
            if (!HasAccountOperationSelectionResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received AccountOperationSelectionResponse. No AccountOperationSelectionResultListener available", responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }

            // The listener is read before EndServiceDialogue and the result is built and delivered
            // after it, so the dialogue is already over when the listener thread starts.
            var accountOperationSelectionResultListener = GetAccountOperationSelectionResultListener(session);
            session.EndServiceDialogue();
            HandleAccountOperationSelectionResponse(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse, accountOperationSelectionResultListener);
        }

        private static bool HasAccountOperationSelectionResultListener(ISession session)
        {
            return session.HasListener<IAccountOperationSelectionResultListener>();
        }

        private static IAccountOperationSelectionResultListener GetAccountOperationSelectionResultListener(ISession session)
        {
            return session.GetListener<IAccountOperationSelectionResultListener>();
        }

        private static void HandleAccountOperationSelectionResponse(MessageHeader requestHeader, NexoAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse, IAccountOperationSelectionResultListener listener)
        {
            // Only Success and Failure reach the listener; any other Result value is logged as an
            // error and no callback is made.
            switch (accountOperationSelectionResponse.Response.Result)
            {
                case Result.Success:
                    var accountSelectionResult = BuildAccountOperationSelectionSuccessResult(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
                    LogAccountOperationSelectionSuccessResult(accountSelectionResult);
                    // Logging happens before the thread starts, so the Info entry always precedes
                    // whatever the listener does with the result.
                    NotifySuccessOnNewThread(listener, accountSelectionResult);
                    break;
                case Result.Failure:
                    var accountSelectionFailure = BuildAccountOperationSelectionFailureResult(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
                    LogAccountOperationSelectionFailureResult(accountSelectionFailure);
                    NotifyFailureOnNewThread(listener, accountSelectionFailure);
                    break;
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled AccountOperationSelection result: '{2}'", responseHeader.POIID, responseHeader.SaleID, accountOperationSelectionResponse.Response.Result);
                    break;
            }
        }

        private static AccountOperationSelectionResult BuildAccountOperationSelectionSuccessResult(MessageHeader requestHeader, NexoAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            return AccountOperationSelectionResultCreator.CreateNexo(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
        }

        private static AccountOperationSelectionFailureResult BuildAccountOperationSelectionFailureResult(MessageHeader requestHeader, NexoAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            return AccountOperationSelectionResultCreator.CreateFailureNexo(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
        }

        private static void LogAccountOperationSelectionSuccessResult(AccountOperationSelectionResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Account operation selection success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogAccountOperationSelectionFailureResult(AccountOperationSelectionFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Account operation selection failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Builds the failure from the caller's parameters, terminal id, error type and free-text
        /// reason instead of from a response, then logs and delivers it like a failure response; no
        /// session is touched, so no dialogue is ended here.
        /// </summary>
        internal static void NotifyFailureResult(AccountOperationSelectionParameters param, string terminalId, IAccountOperationSelectionResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var accountOperationSelectionFailure = AccountOperationSelectionResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogAccountOperationSelectionFailureResult(accountOperationSelectionFailure);
            NotifyFailureOnNewThread(listener, accountOperationSelectionFailure);
        }

        /// <summary>
        /// Each call starts a new foreground thread, so the caller returns without waiting on
        /// OnSuccess, and an exception from the listener is raised on that thread rather than in
        /// the handler.
        /// </summary>
        private static void NotifySuccessOnNewThread(IAccountOperationSelectionResultListener listener, AccountOperationSelectionResult accountOperationSelectionResult)
        {
            var thread = new Thread(() =>
            {
                listener.OnSuccess(accountOperationSelectionResult);
            });
            thread.Start();
        }

        /// <summary>
        /// Same pattern as the success path: one new thread per notification, running only the
        /// OnFailure call.
        /// </summary>
        private static void NotifyFailureOnNewThread(IAccountOperationSelectionResultListener listener, AccountOperationSelectionFailureResult accountOperationSelectionFailureResult)
        {
            var thread = new Thread(() =>
            {
                listener.OnFailure(accountOperationSelectionFailureResult);
            });
            thread.Start();
        }
    }
}
