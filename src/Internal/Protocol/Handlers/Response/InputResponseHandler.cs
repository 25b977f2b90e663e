/*
 * Turns an input response from the terminal into an input result for the session's input listener.
 * Handle checks for an IInputResultListener, ends the device dialogue rather than a service
 * dialogue, and then dispatches on the result held under InputResult.Response. Success and failure
 * each become a result through InputResultCreator, are logged at Info level and are handed to the
 * listener on a newly started thread. Other result values are logged as errors only.
 * NotifyFailureResult reports a failure built from parameters and an error type without going
 * through a response.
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

    using static Epas.Json.TransportObjects.Result;

    internal static class InputResponseHandler
    {
        private static readonly Logger logger =
                LogManager.GetLogger(typeof(InputResponseHandler).ToString());

        public static void Handle(ISession session, MessageHeader requestHeader,
                InputRequest inputRequest, MessageHeader responseHeader, InputResponse inputResponse)
        {
            // Even without a listener, the device dialogue is ended before returning, matching the
            // normal path.
            if (false == HasInputResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, " +
                                "Unable to notify ECR about received InputResponse. No InputResultListener available",
                        responseHeader.POIID, responseHeader.SaleID);
                session.EndDeviceDialogue();
                return;
            }
            // Fetching the listener before EndDeviceDialogue, and notifying only afterwards, means
            // the listener always runs after the dialogue has ended.
            var listener = GetInputResultListener(session);
            session.EndDeviceDialogue();
            HandleInput(requestHeader, inputRequest, responseHeader, inputResponse, listener);
        }

        private static bool HasInputResultListener(ISession session)
        {
            return session.HasListener<IInputResultListener>();
        }

        private static IInputResultListener GetInputResultListener(ISession session)
        {
            return session.GetListener<IInputResultListener>();
        }

        private static void HandleInput(MessageHeader requestHeader, InputRequest inputRequest,
                MessageHeader responseHeader, InputResponse inputResponse, IInputResultListener listener)
        {
            // The outcome sits one level deeper than in other responses: inside InputResult, not
            // directly on the response.
            var result = inputResponse.InputResult.Response.Result;
            // Only Success and Failure lead to a callback; any other value leaves the listener
            // uncalled.
            switch (result)
            {
                case Success:
                    var successResult = BuildSuccessResult(requestHeader, inputRequest,
                            responseHeader, inputResponse);
                    LogInputSuccessResult(successResult);
                    // Logging happens on the current thread before the hand-off, so the log entry
                    // is written even if listener code later fails.
                    NotifySuccessOnNewThread(listener, successResult);
                    break;
                case Failure:
                    var failureResult = BuildFailureResult(requestHeader, inputRequest,
                            responseHeader, inputResponse);
                    LogInputFailureResult(failureResult);
                    NotifyFailureOnNewThread(listener, failureResult);
                    break;
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled InputResponse result: '{2}'",
                            responseHeader.POIID, responseHeader.SaleID,
                            inputResponse.InputResult.Response.Result);
                    break;
            }
        }

        private static Api.Results.InputResult BuildSuccessResult(MessageHeader requestHeader,
                InputRequest inputRequest, MessageHeader responseHeader, InputResponse inputResponse)
        {
            return InputResultCreator.Create(requestHeader, inputRequest, responseHeader, inputResponse);
        }

        private static Api.Results.InputFailureResult BuildFailureResult(MessageHeader requestHeader,
                InputRequest inputRequest, MessageHeader responseHeader, InputResponse inputResponse)
        {
            return InputResultCreator.CreateFailure(requestHeader, inputRequest, responseHeader, inputResponse);
        }

        private static void LogInputSuccessResult(Api.Results.InputResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Input success: {2}",
                    result.TerminalId, result.EcrId, result);
        }

        private static void LogInputFailureResult(Api.Results.InputFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Input failure: {2}",
                    result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Builds the failure from the caller's parameters, terminal id, error type and extra
        /// reason; it does not end the device dialogue or look at the session.
        /// </summary>
        internal static void NotifyFailureResult(InputParameters param,
                    string terminalId, IInputResultListener listener, FailureErrorType errorType,
                    string additionalReason)
        {
            var result = InputResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogInputFailureResult(result);
            NotifyFailureOnNewThread(listener, result);
        }

        private static void NotifySuccessOnNewThread(IInputResultListener listener,
                Api.Results.InputResult result)
        {
            // Each notification starts its own thread, so the caller is not held up by listener
            // code.
            new Thread(() => listener.OnSuccess(result)).Start();
        }

        private static void NotifyFailureOnNewThread(IInputResultListener listener,
                Api.Results.InputFailureResult result)
        {
            new Thread(() => listener.OnFailure(result)).Start();
        }
    }
}
