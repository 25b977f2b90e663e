/*
 * Turns a received account operation selection response into a call on the session's
 * IAccountOperationSelectionResultListener. Handle checks that the session has that listener,
 * takes it, ends the service dialogue, and then switches on the response's Result. A success or a
 * failure is built by AccountOperationSelectionResultCreator, logged, and passed to the listener
 * on a new thread. NotifyFailureResult uses the same failure path for callers that have only the
 * request parameters. No state is kept beyond the logger.
 */
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
	internal static class EpasAccountOperationSelectionResponseHandler
	{
		#region Fields

		/// <summary>
		/// Logger named by the type's full name, including its namespace; every message in this
		/// class starts with the terminal id and the ECR id.
		/// </summary>
		private static readonly Logger logger = LogManager.GetLogger(typeof(EpasAccountOperationSelectionResponseHandler).ToString());

		#endregion

		#region Methods

		public static void Handle(
			ISession session,
			MessageHeader requestHeader,
			EpasAccountOperationSelectionRequest accountOperationSelectionRequest,
			MessageHeader responseHeader,
			AccountOperationSelectionResponse accountOperationSelectionResponse)
		{
			// Without a listener nobody can be told, so the response is dropped after logging, but
			// the dialogue is still ended on this path, just as when a listener exists.
			if (!HasAccountOperationSelectionResultListener(session))
			{
				logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received AccountOperationSelectionResponse. No AccountOperationSelectionResultListener available", responseHeader.POIID, responseHeader.SaleID);
				session.EndServiceDialogue();
				return;
			}

			// The listener is read from the session before EndServiceDialogue runs and then passed
			// on as an argument, so later changes to the session cannot change which listener is
			// notified.
			IAccountOperationSelectionResultListener listener = GetAccountOperationSelectionResultListener(session);
			session.EndServiceDialogue();

			HandleAccountOperationSelectionResponse(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse, listener);
		}

		private static bool HasAccountOperationSelectionResultListener(ISession session)
		{
			return session.HasListener<IAccountOperationSelectionResultListener>();
		}

		private static IAccountOperationSelectionResultListener GetAccountOperationSelectionResultListener(ISession session)
		{
			return session.GetListener<IAccountOperationSelectionResultListener>();
		}

		private static void HandleAccountOperationSelectionResponse(MessageHeader requestHeader, EpasAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse, IAccountOperationSelectionResultListener listener)
		{

			// Only Success and Failure notify the listener; any other Result value is logged as an
			// error, and the listener hears nothing even though the dialogue has already ended.
			switch (accountOperationSelectionResponse.Response.Result)
			{
				case Result.Success:
					// Both headers and the original request are passed along with the response;
					// AccountOperationSelectionResultCreator decides what the result holds.
					AccountOperationSelectionResult accountOperationSelectionResult = BuildAccountOperationSelectionSuccessResult(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
					// Logging runs on the calling thread before the listener thread is started, so
					// the log entry is always written before any listener work begins.
					LogAccountOperationSelectionSuccessResult(accountOperationSelectionResult);
					NotifySuccessOnNewThread(listener, accountOperationSelectionResult);
					break;

				case Result.Failure:
					AccountOperationSelectionFailureResult accountOperationSelectionFailureResult = BuildAccountOperationSelectionFailureResult(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
					LogAccountOperationSelectionFailureResult(accountOperationSelectionFailureResult);
					NotifyFailureOnNewThread(listener, accountOperationSelectionFailureResult);
					break;

				default:
					logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled AccountOperationSelection result: '{2}'", responseHeader.POIID, responseHeader.SaleID, accountOperationSelectionResponse.Response.Result);
					break;
			}
		}

		private static AccountOperationSelectionResult BuildAccountOperationSelectionSuccessResult(MessageHeader requestHeader, EpasAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
		{
			return AccountOperationSelectionResultCreator.CreateEpas(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
		}

		private static AccountOperationSelectionFailureResult BuildAccountOperationSelectionFailureResult(MessageHeader requestHeader, EpasAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
		{
			return AccountOperationSelectionResultCreator.CreateFailureEpas(requestHeader, accountOperationSelectionRequest, responseHeader, accountOperationSelectionResponse);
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
		/// Failure path for callers that have no response message. The result is built from the API
		/// parameters, terminal id, error type and reason text, then logged and delivered the same
		/// way as a failure reported by the terminal.
		/// </summary>
		internal static void NotifyFailureResult(Api.Parameters.AccountOperationSelectionParameters param, string terminalId, IAccountOperationSelectionResultListener listener, FailureErrorType errorType, string additionalReason)
		{
			AccountOperationSelectionFailureResult accountOperationSelectionFailureResult = AccountOperationSelectionResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
			LogAccountOperationSelectionFailureResult(accountOperationSelectionFailureResult);
			NotifyFailureOnNewThread(listener, accountOperationSelectionFailureResult);
		}

		private static void NotifySuccessOnNewThread(IAccountOperationSelectionResultListener listener, AccountOperationSelectionResult accountOperationSelectionResult)
		{
			// Each notification gets its own new thread, so Handle returns without waiting for the
			// listener. The thread is a foreground thread by default, and separately started
			// notifications have no defined order relative to each other.
			new System.Threading.Thread(() => listener.OnSuccess(accountOperationSelectionResult)).Start();
		}

		private static void NotifyFailureOnNewThread(IAccountOperationSelectionResultListener listener, AccountOperationSelectionFailureResult accountOperationSelectionFailureResult)
		{
			new System.Threading.Thread(() => listener.OnFailure(accountOperationSelectionFailureResult)).Start();
		}

		#endregion
	}
}
