/*
 * Turns a logout response from the terminal into a logout result for the session's logout listener
 * and records a successful logout on the session. Handle checks for an ILogoutResultListener, ends
 * the service dialogue, and then switches on Response.Result. On success, the session's LoggedOut
 * flag is set before the result is built, logged and handed to the listener on a new thread. A
 * failure follows the same path without touching the flag. Two further entry points report a
 * success or a failure built from LogoutParameters, without any response message.
 */
namespace Ixdara.Vim.Internal.Protocol.Handlers.Response
{
    using System.Threading;
    using Api.Common;
    using Api.Listeners;
    using Api.Parameters;
    using Epas.Json.TransportObjects;
    using NLog;
    using ResultCreators;
    using LogoutResult = Api.Results.LogoutResult;
    using LogoutFailureResult = Api.Results.LogoutFailureResult;

    using static Epas.Json.TransportObjects.Result;

    internal static class LogoutResponseHandler
    {
        private static readonly Logger logger =
                LogManager.GetLogger(typeof(LogoutResponseHandler).ToString());

        public static void Handle(ISession session, MessageHeader requestHeader,
                LogoutRequest logoutRequest, MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            // The service dialogue is ended on this early-return path too, so it is closed whether
            // or not a listener exists.
            if (false == HasLogoutResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, " +
                                "Unable to notify ECR about received LogoutResponse. No LogoutResultListener available",
                        responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }
            // The listener is retrieved before the dialogue ends; the session is then passed on as
            // well, because a successful logout must update it.
            var listener = GetLogoutResultListener(session);
            session.EndServiceDialogue();
            HandleLogout(session, requestHeader, logoutRequest, responseHeader, logoutResponse, listener);
        }

        private static bool HasLogoutResultListener(ISession session)
        {
            return session.HasListener<ILogoutResultListener>();
        }

        private static ILogoutResultListener GetLogoutResultListener(ISession session)
        {
            return session.GetListener<ILogoutResultListener>();
        }

        /// <summary>
        /// Reports a logout success built only from the parameters' EcrId and the given terminal
        /// id. Unlike the response path, it does not set session.LoggedOut or end any dialogue.
        /// </summary>
        internal static void NotifyLoggedOutSuccessful(
                LogoutParameters logoutParams, string terminalId, ILogoutResultListener listener)
        {
            var result = BuildLogoutResult(logoutParams, terminalId);
            LogLogoutResult(result);
            NotifySuccessOnNewThread(listener, result);
        }

        /// <summary>
        /// This overload fills only EcrId and TerminalId; the overload taking headers builds a full
        /// result through LogoutResultCreator.
        /// </summary>
        private static LogoutResult BuildLogoutResult(
                LogoutParameters logoutParams, string terminalId)
        {
            return new LogoutResult.Builder()
                    .EcrId(logoutParams.EcrId).TerminalId(terminalId).Build();
        }

        private static void HandleLogout(ISession session, MessageHeader requestHeader,
                LogoutRequest logoutRequest, MessageHeader responseHeader,
                LogoutResponse logoutResponse, ILogoutResultListener listener)
        {
            var result = logoutResponse.Response.Result;
            // Only Success and Failure produce a callback; other values are logged as errors and
            // the listener is not notified.
            switch (result)
            {
                case Success:
                    // The flag is set before the notification thread starts, so it already reads
                    // true when the listener runs. It is never set on failure or for unknown
                    // results.
                    session.LoggedOut = true;
                    var successResult = BuildLogoutResult(requestHeader, logoutRequest,
                            responseHeader, logoutResponse);
                    LogLogoutResult(successResult);
                    NotifySuccessOnNewThread(listener, successResult);
                    break;
                case Failure:
                    var failureResult = BuildLogoutFailureResult(requestHeader, logoutRequest,
                            responseHeader, logoutResponse);
                    LogLogoutFailureResult(failureResult);
                    NotifyFailureOnNewThread(listener, failureResult);
                    break;
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, " +
                            "Unhandled LogoutResponse result: '{2}'",
                            responseHeader.POIID, responseHeader.SaleID,
                            logoutResponse.Response.Result);
                    break;
            }
        }

        private static LogoutResult BuildLogoutResult(MessageHeader requestHeader,
                LogoutRequest logoutRequest, MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            return LogoutResultCreator.Create(requestHeader, logoutRequest, responseHeader, logoutResponse);
        }

        private static LogoutFailureResult BuildLogoutFailureResult(MessageHeader requestHeader,
                LogoutRequest logoutRequest, MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            return LogoutResultCreator.CreateFailure(requestHeader, logoutRequest, responseHeader, logoutResponse);
        }

        private static void LogLogoutResult(LogoutResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Logout success: {2}",
                    result.TerminalId, result.EcrId, result);
        }

        private static void LogLogoutFailureResult(LogoutFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Logout failure: {2}",
                    result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Builds a failure from parameters, terminal id, error type and extra reason; it leaves
        /// the session and its LoggedOut flag unchanged.
        /// </summary>
        internal static void NotifyFailureResult(LogoutParameters param,
                string terminalId, ILogoutResultListener listener, FailureErrorType errorType,
                string additionalReason)
        {
            var result = LogoutResultCreator.CreateFailure(
                    errorType, param, terminalId, additionalReason);
            LogLogoutFailureResult(result);
            NotifyFailureOnNewThread(listener, result);
        }

        private static void NotifySuccessOnNewThread(ILogoutResultListener listener,
                LogoutResult result)
        {
            // A fresh thread per notification keeps listener code off the calling thread; separate
            // notifications have no ordering between them.
            new Thread(() => listener.OnSuccess(result)).Start();
        }

        private static void NotifyFailureOnNewThread(ILogoutResultListener listener,
                LogoutFailureResult failure)
        {
            new Thread(() => listener.OnFailure(failure)).Start();
        }
    }
}
