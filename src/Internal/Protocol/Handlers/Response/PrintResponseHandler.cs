/*
 * Turns a print response from the terminal into a success or failure result and delivers it to the
 * session's print result listener on the calling thread. Handle checks first that a listener is
 * registered; without one the response is logged and discarded. HandlePrint branches on the
 * response's Result value. Success and failure each build a result through PrintResultCreator from
 * both the request and the response, log it, and notify the listener, while any other value is
 * only logged. NotifyFailureResult builds a failure from call parameters instead of a response
 * message and reuses the same logging and notification steps.
 */
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Handlers.Response
{
    internal static class PrintResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(PrintResponseHandler).ToString());

        /// <summary>
        /// Takes the request header and body together with the response so the result creator can
        /// combine what was sent with what came back. The response header supplies the ids for the
        /// missing-listener log.
        /// </summary>
        public static void Handle(ISession session, MessageHeader requestHeader, PrintRequest printRequest, MessageHeader responseHeader, PrintResponse printResponse)
        {
            if (!HasPrintResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received PrintResponse. No PrintResultListener available",
                    responseHeader.POIID, responseHeader.SaleID);
                return;
            }

            IPrintResultListener listener = GetPrintResultListener(session);

            HandlePrint(requestHeader, printRequest, responseHeader, printResponse, listener);
        }

        private static bool HasPrintResultListener(ISession session)
        {
            return session.HasListener<IPrintResultListener>();
        }

        private static IPrintResultListener GetPrintResultListener(ISession session)
        {
            return session.GetListener<IPrintResultListener>();
        }

        private static void HandlePrint(MessageHeader requestHeader, PrintRequest printRequest, MessageHeader responseHeader, PrintResponse printResponse, IPrintResultListener listener)
        {
            // Only Success and Failure reach the listener. Any other Result value is logged as
            // unhandled, and the listener gets no callback at all for that response.
            switch (printResponse.Response.Result)
            {
                case Result.Success:
                    PrintResult successResult = BuildPrintSuccessResult(requestHeader, printRequest, responseHeader, printResponse);
                    LogPrintSuccessResult(successResult);
                    NotifySuccess(listener, successResult);
                    break;

                case Result.Failure:
                    PrintFailureResult failureResult = BuildPrintFailureResult(requestHeader, printRequest, responseHeader, printResponse);
                    LogPrintFailureResult(failureResult);
                    NotifyFailure(listener, failureResult);
                    break;

                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled Print result: '{2}'", responseHeader.POIID, responseHeader.SaleID, printResponse.Response.Result);
                    break;
            }
        }

        private static PrintResult BuildPrintSuccessResult(MessageHeader requestHeader, PrintRequest printRequest, MessageHeader responseHeader, PrintResponse printResponse)
        {
            // Success and failure results come from separate creator methods with the same four
            // inputs, so each result type is assembled in one place.
            return PrintResultCreator.Create(requestHeader, printRequest, responseHeader, printResponse);
        }

        private static PrintFailureResult BuildPrintFailureResult(MessageHeader requestHeader, PrintRequest printRequest, MessageHeader responseHeader, PrintResponse printResponse)
        {
            return PrintResultCreator.CreateFailure(requestHeader, printRequest, responseHeader, printResponse);
        }

        private static void LogPrintSuccessResult(PrintResult result)
        {
            // Logged before notification, so the entry exists even if the listener's callback
            // throws.
            logger.Info("TerminalId: {0}, EcrId: {1}, Print success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogPrintFailureResult(PrintFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Print failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Builds a failure result from the print parameters, terminal id, error type and extra
        /// reason, with no terminal message involved. The listener is passed in directly rather
        /// than looked up from a session, so the caller must supply a non-null one or OnFailure
        /// cannot be called.
        /// </summary>
        internal static void NotifyFailureResult(PrintParameters param, string terminalId, IPrintResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var failureResult = PrintResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogPrintFailureResult(failureResult);
            NotifyFailure(listener, failureResult);
        }

        /// <summary>
        /// The listener runs on the caller's thread, so a slow OnSuccess or OnFailure blocks Handle
        /// or NotifyFailureResult. An exception from the listener propagates back to that caller.
        /// </summary>
        private static void NotifySuccess(IPrintResultListener listener, PrintResult printResult)
        {
            listener.OnSuccess(printResult);
        }

        private static void NotifyFailure(IPrintResultListener listener, PrintFailureResult printFailureResult)
        {
            listener.OnFailure(printFailureResult);
        }
    }
}
