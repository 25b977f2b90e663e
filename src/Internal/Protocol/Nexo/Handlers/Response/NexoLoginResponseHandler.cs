/*
 * Handles a Nexo login response by delivering a LoginResult or LoginFailureResult to the session's
 * ILoginResultListener. Handle ends the service dialogue whether or not a listener exists, and
 * HandleLogin then switches on the Result code. A successful login also updates shared state
 * before the listener hears of it: the session's LoggedOut flag is cleared and the result's
 * terminal capabilities are stored on the InternalTerminalInformation passed in.
 * NotifyFailureResult gives the same log-and-notify path for failures built from LoginParameters
 * rather than a response.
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

    internal static class NexoLoginResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(NexoLoginResponseHandler).ToString());

        public static void Handle(ISession session, InternalTerminalInformation internalTerminalInformation, MessageHeader requestHeader, NexoLoginRequest loginRequest, MessageHeader responseHeader, NexoLoginResponse loginResponse)
        {
            // Without a listener the response is only logged by terminal and ECR id; the session
            // state and terminal information are left untouched, since HandleLogin is never
            // reached.
            if (!HasLoginResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received LoginResponse. No LoginResultListener available", responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }

            var loginResultListener = GetLoginResultListener(session);
            // The listener is captured first because the dialogue is ended before the login
            // outcome is processed.
            session.EndServiceDialogue();
            HandleLogin(session, internalTerminalInformation, requestHeader, loginRequest, responseHeader, loginResponse, loginResultListener);
        }

        private static bool HasLoginResultListener(ISession session)
        {
            return session.HasListener<ILoginResultListener>();
        }

        private static ILoginResultListener GetLoginResultListener(ISession session)
        {
            return session.GetListener<ILoginResultListener>();
        }

        private static void HandleLogin(ISession session, InternalTerminalInformation internalTerminalInformation, MessageHeader requestHeader, NexoLoginRequest loginRequest, MessageHeader responseHeader, NexoLoginResponse loginResponse, ILoginResultListener listener)
        {
            switch (loginResponse.Response.Result)
            {
                case Result.Success:
                    // Cleared only on Success; a Failure or an unhandled Result leaves LoggedOut
                    // as it was.
                    session.LoggedOut = false;
                    var loginResult = BuildLoginResult(requestHeader, loginRequest, responseHeader, loginResponse);
                    LogLoginResult(loginResult);
                    // Capabilities come from the built result rather than the raw response, and
                    // are stored before the listener thread starts, so OnSuccess already sees them
                    // on InternalTerminalInformation.
                    internalTerminalInformation.TerminalCapabilities = loginResult.TerminalCapabilities;
                    NotifySuccessOnNewThread(listener, loginResult);
                    break;
                case Result.Failure:
                    var loginFailure = BuildLoginFailureResult(requestHeader, loginRequest, responseHeader, loginResponse);
                    LogLoginFailureResult(loginFailure);
                    NotifyFailureOnNewThread(listener, loginFailure);
                    break;
                default:
                    // Neither the session nor the terminal information changes here, and the
                    // listener gets no callback.
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled LoginResponse result: '{2}'", responseHeader.POIID, responseHeader.SaleID, loginResponse.Response.Result);
                    break;
            }
        }

        private static LoginResult BuildLoginResult(MessageHeader requestHeader, NexoLoginRequest loginRequest, MessageHeader responseHeader, NexoLoginResponse loginResponse)
        {
            return LoginResultCreator.CreateNexo(requestHeader, loginRequest, responseHeader, loginResponse);
        }

        private static LoginFailureResult BuildLoginFailureResult(MessageHeader requestHeader, NexoLoginRequest loginRequest, MessageHeader responseHeader, NexoLoginResponse loginResponse)
        {
            return LoginResultCreator.CreateFailureNexo(requestHeader, loginRequest, responseHeader, loginResponse);
        }

        private static void LogLoginResult(LoginResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Login success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogLoginFailureResult(LoginFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Login failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Builds the failure from the login parameters, terminal id, error type and reason, so no
        /// response or session is needed and LoggedOut is not changed.
        /// </summary>
        internal static void NotifyFailureResult(LoginParameters param, string terminalId, ILoginResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var loginFailure = LoginResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogLoginFailureResult(loginFailure);
            NotifyFailureOnNewThread(listener, loginFailure);
        }

        /// <summary>
        /// A new thread per callback lets the caller return without waiting on the listener's
        /// OnSuccess.
        /// </summary>
        private static void NotifySuccessOnNewThread(ILoginResultListener listener, LoginResult loginResult)
        {
            var thread = new Thread(() =>
            {
                listener.OnSuccess(loginResult);
            });
            thread.Start();
        }

        private static void NotifyFailureOnNewThread(ILoginResultListener listener, LoginFailureResult loginFailure)
        {
            var thread = new Thread(() =>
            {
                listener.OnFailure(loginFailure);
            });
            thread.Start();
        }
    }
}
