/*
 * Converts an input response from the terminal into an input result for the ECR's registered
 * listener. Handle checks the session for an IInputResultListener and, if there is none, logs an
 * error and stops. Otherwise the outcome is read from the nested InputResult of the response and
 * decides between success and failure. InputResultCreator builds the matching result, which is
 * logged and passed to the listener on its own thread. NotifyFailureResult is a static path for
 * reporting failures built from parameters rather than from a response.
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
    internal class InputResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(InputResponseHandler).ToString());

        /// <summary>
        /// Only the listener registry of this session is used; it is fixed at construction.
        /// </summary>
        private readonly EpasSession session;

        public InputResponseHandler(EpasSession epasSession)
        {
            session = epasSession;
        }

        public void Handle(MessageHeader requestHeader, InputRequest inputRequest,
                            MessageHeader responseHeader, InputResponse inputResponse)
        {
            // No result is built when the listener is missing; the error log takes its ids from
            // the response header.
            if (!HasInputResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received InputResponse. No InputResultListener available",
                                       responseHeader.POIID, responseHeader.SaleID);
                return;
            }

            var listener = GetInputResultListener();
            HandleInput(listener, requestHeader, inputRequest, responseHeader, inputResponse);
        }

        private bool HasInputResultListener()
        {
            return session.HasListener<IInputResultListener>();
        }

        private IInputResultListener GetInputResultListener()
        {
            return session.GetListener<IInputResultListener>();
        }

        private void HandleInput(IInputResultListener listener, MessageHeader requestHeader, InputRequest inputRequest,
                                 MessageHeader responseHeader, InputResponse inputResponse)
        {
            // Unlike the other response types, the outcome sits one level deeper, under
            // InputResult, rather than directly on the response.
            var result = inputResponse.InputResult.Response.Result;
            // A Result other than Success or Failure is logged as an error and leads to no
            // callback.
            switch (result)
            {
                case Result.Success:
                    var inputResult = BuildSuccessResult(requestHeader, inputRequest, responseHeader, inputResponse);
                    // The result is logged before the listener thread starts, so the log entry
                    // precedes the callback.
                    LogInputSuccessResult(inputResult);
                    NotifySuccessToListenerOnNewThread(listener, inputResult);
                    break;
                case Result.Failure:
                    var inputFailure = BuildFailureResult(requestHeader, inputRequest, responseHeader, inputResponse);
                    LogInputFailureResult(inputFailure);
                    NotifyFailureToListenerOnNewThread(listener, inputFailure);
                    break;
                default:
                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled InputResponse result: {2}",
                                               responseHeader.POIID, responseHeader.SaleID, inputResponse.InputResult.Response.Result);
                    break;
            }
        }

        private void LogInputSuccessResult(InputResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Input success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogInputFailureResult(InputFailureResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Input failure: {2}", result.TerminalId, result.EcrId, result);
        }

        private InputResult BuildSuccessResult(MessageHeader requestHeader, InputRequest inputRequest,
                                               MessageHeader responseHeader, InputResponse inputResponse)
        {
            return InputResultCreator.Create(requestHeader, inputRequest, responseHeader, inputResponse);
        }

        private InputFailureResult BuildFailureResult(MessageHeader requestHeader, InputRequest inputRequest,
                                                                   MessageHeader responseHeader, InputResponse inputResponse)
        {
            return InputResultCreator.CreateFailure(requestHeader, inputRequest, responseHeader, inputResponse);
        }

        /// <summary>
        /// Creates the failure from input parameters, terminal id, error type and additional
        /// reason, with no request/response messages. Being static, it skips the session lookup and
        /// delivers straight to the listener the caller supplies.
        /// </summary>
        internal static void NotifyFailureResult(InputParameters param, string terminalId, IInputResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var result = InputResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogInputFailureResult(result);
            NotifyFailureToListenerOnNewThread(listener, result);
        }

        private void NotifySuccessToListenerOnNewThread(IInputResultListener listener, InputResult result)
        {
            // Starting a fresh thread lets Handle return at once; callbacks from separate
            // responses may overlap or arrive in any order.
            new Thread(() => listener.OnSuccess(result)).Start();
        }

        private static void NotifyFailureToListenerOnNewThread(IInputResultListener listener, InputFailureResult result)
        {
            new Thread(() => listener.OnFailure(result)).Start();
        }
    }
}
