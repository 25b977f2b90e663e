/*
 * Turns an enable service response from the terminal into a reset context result for the ECR.
 * Handle looks up an IResetContextResultListener in the session and stops with an error log when
 * none is registered. Otherwise the response's Result value selects success or failure.
 * ResetContextResultCreator then builds the matching result from the request and response pair,
 * and the result is logged and delivered to the listener on a separate thread. The static
 * NotifyFailureResult reaches the same failure logging and delivery from parameters alone, without
 * a received response.
 */
using NLog;
using System.Threading;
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
    /// <summary>
    /// The answer to an EnableServiceRequest is reported to the ECR as a reset context result, so
    /// the listener type differs from the message name.
    /// </summary>
    internal class EnableServiceResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EnableServiceResponseHandler).ToString());

        /// <summary>
        /// Assigned only in the constructor; used solely to find the reset context listener.
        /// </summary>
        private readonly EpasSession session;

        public EnableServiceResponseHandler(EpasSession epasSession)
        {
            session = epasSession;
        }

        public void Handle(MessageHeader requestHeader, EnableServiceRequest enableServiceRequest,
                           MessageHeader responseHeader, EnableServiceResponse enableServiceResponse)
        {
            // Returning here means the response is not turned into a result at all; the error log
            // uses the POIID and SaleID of the response header as terminal and ECR ids.
            if (!HasResetContextResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received EnableServiceResponse. No ResetContextResultListener available", responseHeader.POIID, responseHeader.SaleID);
                return;
            }

            var listener = GetResetContextResultListener();
            HandleEnableServiceResponse(listener, requestHeader, enableServiceRequest, responseHeader, enableServiceResponse);
        }

        private bool HasResetContextResultListener()
        {
            return session.HasListener<IResetContextResultListener>();
        }

        private IResetContextResultListener GetResetContextResultListener()
        {
            return session.GetListener<IResetContextResultListener>();
        }

        private void HandleEnableServiceResponse(IResetContextResultListener listener, MessageHeader requestHeader, EnableServiceRequest enableServiceRequest,
                                                   MessageHeader responseHeader, EnableServiceResponse enableServiceResponse)
        {
            // Success and Failure each produce a callback. Any other value only logs an error, and
            // the listener receives nothing for this response.
            switch (enableServiceResponse.Response.Result)
            {
                case Result.Success:
                    var resetContextResult = BuildResetContextSuccessResult(requestHeader, enableServiceRequest, responseHeader, enableServiceResponse);
                    // The result is logged on the calling thread before the listener thread is
                    // started, so the log line is written ahead of the callback.
                    LogResetContextSuccessResult(resetContextResult);
                    NotifySuccessToListenerOnNewThread(listener, resetContextResult);
                    break;
                case Result.Failure:
                    var resetContextFailureResult = BuildResetContextFailureResult(requestHeader, enableServiceRequest, responseHeader, enableServiceResponse);
                    LogResetContextFailureResult(resetContextFailureResult);
                    NotifyFailureToListenerOnNewThread(listener, resetContextFailureResult);
                    break;
                default:
                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled EnableService result:{2}", responseHeader.POIID, responseHeader.SaleID, enableServiceResponse.Response.Result);
                    break;
            }
        }

        private ResetContextResult BuildResetContextSuccessResult(MessageHeader requestHeader, EnableServiceRequest enableServiceRequest,
                                                                   MessageHeader responseHeader, EnableServiceResponse enableServiceResponse)
        {
            return ResetContextResultCreator.Create(requestHeader, enableServiceRequest, responseHeader, enableServiceResponse);
        }

        private ResetContextFailureResult BuildResetContextFailureResult(MessageHeader requestHeader, EnableServiceRequest enableServiceRequest,
                                                                          MessageHeader responseHeader, EnableServiceResponse enableServiceResponse)
        {
            return ResetContextResultCreator.CreateFailure(requestHeader, enableServiceRequest, responseHeader, enableServiceResponse);
        }

        private void LogResetContextSuccessResult(ResetContextResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Reset context success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogResetContextFailureResult(ResetContextFailureResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Reset context failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Used where no response pair exists. The failure is created from the reset context
        /// parameters, terminal id, error type and extra reason, and goes to the listener the
        /// caller passes in, with no session lookup.
        /// </summary>
        internal static void NotifyFailureResult(ResetContextParameters param, string terminalId, IResetContextResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var result = ResetContextResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogResetContextFailureResult(result);
            NotifyFailureToListenerOnNewThread(listener, result);
        }

        private void NotifySuccessToListenerOnNewThread(IResetContextResultListener listener, ResetContextResult resetContextResult)
        {
            // A new thread per callback keeps the listener's work off the calling thread.
            // Callbacks for different responses are not ordered relative to each other.
            new Thread(() => listener.OnSuccess(resetContextResult)).Start();
        }

        private static void NotifyFailureToListenerOnNewThread(IResetContextResultListener listener, ResetContextFailureResult failureResult)
        {
            new Thread(() => listener.OnFailure(failureResult)).Start();
        }
    }
}
