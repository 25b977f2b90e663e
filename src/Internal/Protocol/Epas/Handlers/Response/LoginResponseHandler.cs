/*
 * Processes a login response from the terminal. It updates shared session state, stores the
 * terminal's capabilities, and reports a login result to the ECR's listener. Handle requires an
 * ILoginResultListener in the session and otherwise logs an error and returns without touching any
 * state. The response's Result value then sets the session's LoggedOut flag. On success,
 * LoginResultCreator builds the result, its capabilities are copied into the shared
 * EpasTerminalInformation, and the listener is notified on a new thread. Failures follow the same
 * build, log and notify path, and the static NotifyFailureResult offers that failure path without
 * a received response.
 */
using NLog;
using System.Collections.Generic;
using System.Threading;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
    internal class LoginResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(LoginResponseHandler).ToString());

        private readonly EpasSession session;
        /// <summary>
        /// Shared terminal information that this handler writes on each successful login; it is
        /// supplied by the constructor's caller.
        /// </summary>
        private readonly EpasTerminalInformation epasTerminalInformation;

        public LoginResponseHandler(EpasSession session, EpasTerminalInformation epasTerminalInformation)
        {
            this.session = session;
            this.epasTerminalInformation = epasTerminalInformation;
        }

        public void Handle(MessageHeader requestHeader, LoginRequest loginRequest,
                           MessageHeader responseHeader, LoginResponse loginResponse)
        {
            // This check comes first, so without a listener the LoggedOut flag and the stored
            // capabilities are left unchanged by this response.
            if (!HasLoginResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received LoginResponse. No LoginResultListener available", responseHeader.POIID, responseHeader.SaleID);
                return;
            }

            var listener = GetLoginResultListener();
            HandleLogin(listener, requestHeader, loginRequest, responseHeader, loginResponse);
        }

        private bool HasLoginResultListener()
        {
            return session.HasListener<ILoginResultListener>();
        }

        private ILoginResultListener GetLoginResultListener()
        {
            return session.GetListener<ILoginResultListener>();
        }

        private void HandleLogin(ILoginResultListener listener, MessageHeader requestHeader, LoginRequest loginRequest,
                                                   MessageHeader responseHeader, LoginResponse loginResponse)
        {
            // Every branch sets LoggedOut. Only Success clears it, while Failure and any
            // unexpected value mark the session logged out. An unexpected value also gets no
            // callback.
            switch (loginResponse.Response.Result)
            {
                case Result.Success:
                    // Cleared before the result is built and before the listener runs, so the
                    // session already counts as logged in when OnSuccess is called.
                    session.LoggedOut = false;
                    var loginResult = BuildLoginResult(requestHeader, loginRequest, responseHeader, loginResponse);
                    LogLoginResult(loginResult);
                    // Stored before the listener thread starts, so the capabilities are in place
                    // by the time OnSuccess runs. Each successful login replaces the previous list
                    // with the new one.
                    SaveTerminalCapabilities(loginResult.TerminalCapabilities);

                    NotifySuccessToListenerOnNewThread(listener, loginResult);
                    break;
                case Result.Failure:
                    session.LoggedOut = true;
                    var loginFailure = BuildLoginFailureResult(requestHeader, loginRequest, responseHeader, loginResponse);
                    LogLoginFailureResult(loginFailure);
                    NotifyFailureToListenerOnNewThread(listener, loginFailure);
                    break;
                default:
                    session.LoggedOut = true;
                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled LoginResponse result:{2}", responseHeader.POIID, responseHeader.SaleID, loginResponse.Response.Result);
                    break;
            }
        }

        private LoginResult BuildLoginResult(MessageHeader requestHeader, LoginRequest loginRequest,
                                             MessageHeader responseHeader, LoginResponse loginResponse)
        {
            return LoginResultCreator.Create(requestHeader, loginRequest, responseHeader, loginResponse);
        }

        private LoginFailureResult BuildLoginFailureResult(MessageHeader requestHeader, LoginRequest loginRequest,
                                                                    MessageHeader responseHeader, LoginResponse loginResponse)
        {
            return LoginResultCreator.CreateFailure(requestHeader, loginRequest, responseHeader, loginResponse);
        }

        private void LogLoginResult(LoginResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Login success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogLoginFailureResult(LoginFailureResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Login failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Assigns the list reference to the shared terminal information, replacing whatever list
        /// was stored before.
        /// </summary>
        private void SaveTerminalCapabilities(List<TerminalCapabilitiesType> terminalCapabilities)
        {
            epasTerminalInformation.TerminalCapabilities = terminalCapabilities;
        }

        /// <summary>
        /// Builds a login failure from parameters, terminal id, error type and reason instead of a
        /// message pair. It does not change the LoggedOut flag, and it delivers to the listener the
        /// caller passes in.
        /// </summary>
        internal static void NotifyFailureResult(LoginParameters param, string terminalId, ILoginResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var result = LoginResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogLoginFailureResult(result);
            NotifyFailureToListenerOnNewThread(listener, result);
        }

        private void NotifySuccessToListenerOnNewThread(ILoginResultListener listener, LoginResult loginResult)
        {
            // One thread per callback, so Handle returns without waiting for the listener;
            // callbacks from separate responses are not ordered.
            new Thread(() => listener.OnSuccess(loginResult)).Start();
        }

        private static void NotifyFailureToListenerOnNewThread(ILoginResultListener listener, LoginFailureResult loginFailure)
        {
            new Thread(() => listener.OnFailure(loginFailure)).Start();
        }
    }
}
