/*
 * Turns a logout response from the terminal into a result for the ILogoutResultListener registered
 * on the session. Handle first checks that such a listener exists. HandleLogout then branches on
 * the response's Result: Success marks the session logged out and builds a LogoutResult, Failure
 * builds a LogoutFailureResult, and any other value is only logged. Each outcome is logged at Info
 * level before the listener is called on a newly started thread, so Handle returns without waiting
 * for the listener. The two internal static methods report success or failure from
 * LogoutParameters alone, with no response message or session.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
    using System.Threading;
    using Api.Common;
    using Api.Listeners;
    using Api.Parameters;
    using Api.Results;
    using Internal.Protocol.Epas.Json.TransportObjects.Common;
    using Internal.Protocol.Epas.Json.TransportObjects.Request;
    using Internal.Protocol.Epas.Json.TransportObjects.Response;
    using Internal.ResultCreators;
    using NLog;
    using Json.TransportObjects.Response;

    internal class LogoutResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(LogoutResponseHandler).ToString());

        /// <summary>
        /// Shared session that supplies the listener and receives the LoggedOut flag on a
        /// successful response.
        /// </summary>
        private readonly EpasSession session;

        public LogoutResponseHandler(EpasSession session)
        {
            this.session = session;
        }

        public void Handle(MessageHeader requestHeader, LogoutRequest logoutRequest, MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            // Without a listener the response is dropped after logging. In that case the session's
            // LoggedOut flag is left unchanged, even for a successful logout.
            if (!this.HasLogoutResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received LogoutResponse. No LogoutResultListener available", responseHeader.POIID, responseHeader.SaleID);

                return;
            }

            var listener = this.GetLogoutResultListener();

            this.HandleLogout(listener, requestHeader, logoutRequest, responseHeader, logoutResponse);
        }

        private bool HasLogoutResultListener()
        {
            return this.session.HasListener<ILogoutResultListener>();
        }

        private ILogoutResultListener GetLogoutResultListener()
        {
            return this.session.GetListener<ILogoutResultListener>();
        }

        /// <summary>
        /// Reports a successful logout built only from the ECR id in logoutParams and the given
        /// terminal id, for paths that have no LogoutResponse. Unlike a Success response, it does
        /// not set the session's LoggedOut flag.
        /// </summary>
        internal static void NotifyLoggedOutSuccessful(LogoutParameters logoutParams, string terminalId, ILogoutResultListener listener)
        {
            var logoutResult = BuildLogoutResult(logoutParams, terminalId);

            LogLogoutResult(logoutResult);

            NotifySuccessToListenerOnNewThread(listener, logoutResult);
        }

        private static LogoutResult BuildLogoutResult(LogoutParameters logoutParams, string terminalId)
        {
            return new LogoutResult.Builder()
                .EcrId(logoutParams.EcrId)
                .TerminalId(terminalId)
                .Build();
        }

        private void HandleLogout(ILogoutResultListener listener, MessageHeader requestHeader, LogoutRequest logoutRequest, MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            var responseResult = logoutResponse.Response.Result;

            switch (responseResult)
            {
                case Result.Success:

                    // Set before the result is built and the listener thread is started, so the
                    // flag is already true by the time the listener runs.
                    this.session.LoggedOut = true;

                    var logoutResult = this.BuildLogoutResult(requestHeader, logoutRequest, responseHeader, logoutResponse);

                    LogLogoutResult(logoutResult);

                    NotifySuccessToListenerOnNewThread(listener, logoutResult);

                    break;
                case Result.Failure:

                    var logoutFailureResult = BuildLogoutFailureResult(requestHeader, logoutRequest, responseHeader, logoutResponse);

                    LogLogoutFailureResult(logoutFailureResult);

                    NotifyFailureToListenerOnNewThread(listener, logoutFailureResult);

                    break;
                // Any result other than Success or Failure is only logged, and the listener
                // receives neither OnSuccess nor OnFailure for this response.
                default:

                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled LogoutResponse result:{2}", responseHeader.POIID, responseHeader.SaleID, logoutResponse.Response.Result);

                    break;
            }
        }

        private LogoutResult BuildLogoutResult(MessageHeader requestHeader, LogoutRequest logoutRequest, MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            return LogoutResultCreator.Create(requestHeader, logoutRequest, responseHeader, logoutResponse);
        }

        private LogoutFailureResult BuildLogoutFailureResult(MessageHeader requestHeader, LogoutRequest logoutRequest, MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            return LogoutResultCreator.CreateFailure(requestHeader, logoutRequest, responseHeader, logoutResponse);
        }

        private static void LogLogoutResult(LogoutResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Logout success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogLogoutFailureResult(LogoutFailureResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Logout failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Reports a failure that did not come from a LogoutResponse, built from the error type,
        /// the original parameters, the terminal id and the extra reason text.
        /// </summary>
        internal static void NotifyFailureResult(LogoutParameters param, string terminalId, ILogoutResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var logoutFailureResult = LogoutResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);

            LogLogoutFailureResult(logoutFailureResult);

            NotifyFailureToListenerOnNewThread(listener, logoutFailureResult);
        }

        private static void NotifySuccessToListenerOnNewThread(ILogoutResultListener listener, LogoutResult result)
        {
            // Each call starts a new thread, so Handle does not wait for OnSuccess, and anything
            // OnSuccess throws surfaces on that thread rather than in Handle's caller.
            new Thread(() => listener.OnSuccess(result)).Start();
        }

        private static void NotifyFailureToListenerOnNewThread(ILogoutResultListener listener, LogoutFailureResult failure)
        {
            new Thread(() => listener.OnFailure(failure)).Start();
        }
    }
}
