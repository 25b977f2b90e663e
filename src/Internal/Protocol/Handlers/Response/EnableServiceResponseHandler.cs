/*
 * Turns an EnableService response from the terminal into a reset context result for the session's
 * reset context listener. Handle confirms that an IResetContextResultListener is registered, ends
 * the service dialogue, and passes the response to HandleEnableServiceResponse. That method
 * switches on Response.Result: success and failure each go through ResetContextResultCreator, are
 * logged at Info level and are delivered to the listener on a new thread. Other values are only
 * logged as errors. NotifyFailureResult lets other code report a reset context failure directly
 * from parameters and an error type.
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
    using ResetContextResult = Api.Results.ResetContextResult;
    using ResetContextFailureResult = Api.Results.ResetContextFailureResult;

    using static Epas.Json.TransportObjects.Result;

    internal static class EnableServiceResponseHandler
    {
        private static readonly Logger logger =
                LogManager.GetLogger(typeof(EnableServiceResponseHandler).ToString());

        public static void Handle(ISession session, MessageHeader requestHeader,
                EnableServiceRequest enableServiceRequest, MessageHeader responseHeader,
                EnableServiceResponse enableServiceResponse)
        {
            // The missing-listener path still ends the service dialogue, so the session leaves the
            // dialogue whether or not anyone is notified.
            if (false == HasResetContextResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, " +
                                "Unable to notify ECR about received EnableServiceResponse. " +
                                "No ResetContextResultListener available",
                        responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }
            // The listener is looked up while the dialogue is still open, and only then is the
            // dialogue ended; notification happens after both steps.
            var listener = GetResetContextResultListener(session);
            session.EndServiceDialogue();
            HandleEnableServiceResponse(requestHeader, enableServiceRequest, responseHeader, enableServiceResponse, listener);
        }

        private static bool HasResetContextResultListener(ISession session)
        {
            return session.HasListener<IResetContextResultListener>();
        }

        private static IResetContextResultListener GetResetContextResultListener(ISession session)
        {
            return session.GetListener<IResetContextResultListener>();
        }

        private static void HandleEnableServiceResponse(MessageHeader requestHeader,
                EnableServiceRequest enableServiceRequest, MessageHeader responseHeader,
                EnableServiceResponse enableServiceResponse, IResetContextResultListener listener)
        {
            var result = enableServiceResponse.Response.Result;
            // Success and Failure are the only values that reach the listener; for any other value
            // the caller receives no callback.
            switch (result)
            {
                case Success:
                    var successResult = BuildResetContextSuccessResult(requestHeader,
                            enableServiceRequest, responseHeader, enableServiceResponse);
                    LogResetContextSuccessResult(successResult);
                    // Building and logging happen on the calling thread; only the listener call is
                    // moved to a new thread.
                    NotifySuccessOnNewThread(listener, successResult);
                    break;
                case Failure:
                    var failureResult = BuildResetContextFailureResult(requestHeader,
                            enableServiceRequest, responseHeader, enableServiceResponse);
                    LogResetContextFailureResult(failureResult);
                    NotifyFailureOnNewThread(listener, failureResult);
                    break;
                default:
                    // The unknown result value is written into the message so the log shows
                    // exactly what the terminal sent.
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled EnableService result: '{2}'",
                            responseHeader.POIID, responseHeader.SaleID,
                            enableServiceResponse.Response.Result);
                    break;
            }
        }

        private static ResetContextResult BuildResetContextSuccessResult(MessageHeader requestHeader,
                EnableServiceRequest enableServiceRequest, MessageHeader responseHeader,
                EnableServiceResponse enableServiceResponse)
        {
            return ResetContextResultCreator.Create(requestHeader,
                    enableServiceRequest, responseHeader, enableServiceResponse);
        }

        private static ResetContextFailureResult BuildResetContextFailureResult(
                MessageHeader requestHeader, EnableServiceRequest enableServiceRequest,
                MessageHeader responseHeader, EnableServiceResponse enableServiceResponse)
        {
            return ResetContextResultCreator.CreateFailure(
                    requestHeader, enableServiceRequest, responseHeader, enableServiceResponse);
        }

        private static void LogResetContextSuccessResult(ResetContextResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Reset context success: {2}",
                    result.TerminalId, result.EcrId, result);
        }

        private static void LogResetContextFailureResult(ResetContextFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Reset context failure: {2}",
                    result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Builds a failure from parameters, terminal id, error type and additional reason, with no
        /// response headers involved; it does not touch the session or its dialogue.
        /// </summary>
        internal static void NotifyFailureResult(ResetContextParameters param,
                    string terminalId, IResetContextResultListener listener, FailureErrorType errorType,
                    string additionalReason)
        {
            var failureResult = ResetContextResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogResetContextFailureResult(failureResult);
            NotifyFailureOnNewThread(listener, failureResult);
        }

        private static void NotifySuccessOnNewThread(IResetContextResultListener listener,
                ResetContextResult resetContextResult)
        {
            // A new thread is started per call, so Handle never blocks on listener code, and two
            // notifications may run in either order.
            new Thread(() => listener.OnSuccess(resetContextResult)).Start();
        }

        private static void NotifyFailureOnNewThread(IResetContextResultListener listener,
                ResetContextFailureResult failureResult)
        {
            new Thread(() => listener.OnFailure(failureResult)).Start();
        }
    }
}
