/*
 * Turns a received login response into a call on the session's ILoginResultListener and, on
 * success, updates session and terminal state. Handle checks for the listener, takes it, ends the
 * service dialogue, and then switches on the response's Result. On success it clears the session's
 * LoggedOut flag, builds a LoginResult, copies its terminal capabilities into the
 * InternalTerminalInformation passed in, and notifies the listener on a new thread. On failure it
 * builds and logs a LoginFailureResult and notifies the listener the same way, leaving the session
 * and the terminal information unchanged.
 */
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
	internal static class EpasLoginResponseHandler
	{
		#region Fields

		private static readonly Logger logger = LogManager.GetLogger(typeof(EpasLoginResponseHandler).ToString());

		#endregion

		#region Methods

		public static void Handle(
			ISession session,
			InternalTerminalInformation internalTerminalInformation,
			MessageHeader requestHeader,
			EpasLoginRequest loginRequest,
			MessageHeader responseHeader,
			EpasLoginResponse loginResponse)
		{
			// With no listener, the response is only logged and the dialogue ended. LoggedOut and
			// the stored capabilities are not updated either, even for a successful login.
			if (!HasLoginResultListener(session))
			{
				logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received LoginResponse. No LoginResultListener available", responseHeader.POIID, responseHeader.SaleID);
				session.EndServiceDialogue();
				return;
			}

			ILoginResultListener listener = GetLoginResultListener(session);
			session.EndServiceDialogue();

			HandleLogin(session, internalTerminalInformation, requestHeader, loginRequest, responseHeader, loginResponse, listener);
		}

		private static bool HasLoginResultListener(ISession session)
		{
			return session.HasListener<ILoginResultListener>();
		}

		private static ILoginResultListener GetLoginResultListener(ISession session)
		{
			return session.GetListener<ILoginResultListener>();
		}

		private static void HandleLogin(ISession session, InternalTerminalInformation internalTerminalInformation, MessageHeader requestHeader, EpasLoginRequest loginRequest, MessageHeader responseHeader, EpasLoginResponse loginResponse, ILoginResultListener listener)
		{
			switch (loginResponse.Response.Result)
			{
				case Result.Success:
					// The flag is cleared first and only on Success; an unrecognised Result leaves
					// it as it was.
					session.LoggedOut = false;
					LoginResult loginResult = BuildLoginResult(requestHeader, loginRequest, responseHeader, loginResponse);
					LogLoginResult(loginResult);
					// Capabilities are stored before the notification thread starts, so they are
					// already updated by the time the listener runs.
					internalTerminalInformation.TerminalCapabilities = loginResult.TerminalCapabilities;
					NotifySuccessOnNewThread(listener, loginResult);
					break;

				case Result.Failure:
					LoginFailureResult loginFailure = BuildLoginFailureResult(requestHeader, loginRequest, responseHeader, loginResponse);
					LogLoginFailureResult(loginFailure);
					NotifyFailureOnNewThread(listener, loginFailure);
					break;

				default:
					// Any other Result value ends here with an error log: the listener is not
					// called and neither LoggedOut nor the capabilities change.
					logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled LoginResponse result: '{2}'", responseHeader.POIID, responseHeader.SaleID, loginResponse.Response.Result);
					break;
			}
		}

		private static LoginResult BuildLoginResult(MessageHeader requestHeader, EpasLoginRequest loginRequest, MessageHeader responseHeader, EpasLoginResponse loginResponse)
		{
			return LoginResultCreator.CreateEpas(requestHeader, loginRequest, responseHeader, loginResponse);
		}

		private static LoginFailureResult BuildLoginFailureResult(MessageHeader requestHeader, EpasLoginRequest loginRequest, MessageHeader responseHeader, EpasLoginResponse loginResponse)
		{
			return LoginResultCreator.CreateFailureEpas(requestHeader, loginRequest, responseHeader, loginResponse);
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
		/// Builds a login failure from the API parameters, terminal id, error type and reason
		/// instead of from a response message. It then logs and delivers it like a failure reported
		/// by the terminal, and does not touch the session.
		/// </summary>
		internal static void NotifyFailureResult(Api.Parameters.LoginParameters param, string terminalId, ILoginResultListener listener, FailureErrorType errorType, string additionalReason)
		{
			LoginFailureResult loginFailureResult = LoginResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
			LogLoginFailureResult(loginFailureResult);
			NotifyFailureOnNewThread(listener, loginFailureResult);
		}

		private static void NotifySuccessOnNewThread(ILoginResultListener listener, LoginResult loginResult)
		{
			new System.Threading.Thread(() => listener.OnSuccess(loginResult)).Start();
		}

		private static void NotifyFailureOnNewThread(ILoginResultListener listener, LoginFailureResult loginFailure)
		{
			new System.Threading.Thread(() => listener.OnFailure(loginFailure)).Start();
		}

		#endregion
	}
}
