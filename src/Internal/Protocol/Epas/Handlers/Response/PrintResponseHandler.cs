/*
 * Turns a print response from the terminal into a result for the IPrintResultListener registered
 * on the session. Handle checks that a listener exists, then HandlePrint branches on the
 * response's Result: Success builds a PrintResult and Failure builds a PrintFailureResult, and
 * each is logged before the listener is called. Unlike the other response handlers here, the
 * listener is called directly on the thread that runs Handle, so Handle returns only after
 * OnSuccess or OnFailure has returned.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
    using Api.Common;
    using Api.Listeners;
    using Api.Parameters;
    using Api.Results;
    using Internal.Protocol.Epas.Json.TransportObjects.Common;
    using Internal.Protocol.Epas.Json.TransportObjects.Request;
    using Internal.Protocol.Epas.Json.TransportObjects.Response;
    using Internal.ResultCreators;
    using NLog;

    internal class PrintResponseHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(PrintResponseHandler).ToString());

        private readonly EpasSession session;

        public PrintResponseHandler(EpasSession session)
        {
            this.session = session;
        }

        public void Handle(MessageHeader requestHeader, PrintRequest printRequest, MessageHeader responseHeader, PrintResponse printResponse)
        {
            // Without a listener the response is only logged as an error and then dropped.
            if (!this.HasPrintResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received PrintResponse. No PrintResultListener available", responseHeader.POIID, responseHeader.SaleID);
                return;
            }

            var listener = this.GetPrintResultListener();

            this.HandlePrint(listener, requestHeader, printRequest, responseHeader, printResponse);
        }

        private bool HasPrintResultListener()
        {
            return this.session.HasListener<IPrintResultListener>();
        }

        private IPrintResultListener GetPrintResultListener()
        {
            return this.session.GetListener<IPrintResultListener>();
        }

        private void HandlePrint(IPrintResultListener listener, MessageHeader requestHeader, PrintRequest printRequest, MessageHeader responseHeader, PrintResponse printResponse)
        {
            switch (printResponse.Response.Result)
            {
                case Result.Success:

                    var printResult = this.BuildPrintSuccessResult(requestHeader, printRequest, responseHeader, printResponse);

                    // Logged before notifying, so the entry is written even if the listener
                    // throws.
                    this.LogPrintSuccessResult(printResult);

                    this.NotifySuccessToListener(listener, printResult);

                    break;

                case Result.Failure:

                    var printFailureResult = this.BuildPrintFailureResult(requestHeader, printRequest, responseHeader, printResponse);

                    LogPrintFailureResult(printFailureResult);

                    NotifyFailureToListener(listener, printFailureResult);

                    break;
                // Results other than Success and Failure are logged as errors, and the listener is
                // not called.
                default:

                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled Print result:{2}", responseHeader.POIID, responseHeader.SaleID, printResponse.Response.Result);

                    break;
            }
        }

        private PrintResult BuildPrintSuccessResult(MessageHeader requestHeader, PrintRequest printRequest, MessageHeader responseHeader, PrintResponse printResponse)
        {
            return PrintResultCreator.Create(requestHeader, printRequest, responseHeader, printResponse);
        }

        private PrintFailureResult BuildPrintFailureResult(MessageHeader requestHeader, PrintRequest printRequest, MessageHeader responseHeader, PrintResponse printResponse)
        {
             return PrintResultCreator.CreateFailure(requestHeader, printRequest, responseHeader, printResponse);
        }

        private void LogPrintSuccessResult(PrintResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Print success: {2} ", result.TerminalId, result.EcrId, result);
        }

        private static void LogPrintFailureResult(PrintFailureResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Print failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Reports a failure that did not come from a PrintResponse, built from the error type, the
        /// PrintParameters, the terminal id and the extra reason text. The listener runs on the
        /// caller's thread.
        /// </summary>
        internal static void NotifyFailureResult(PrintParameters param, string terminalId, IPrintResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            var printFailureResult =  PrintResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);

            LogPrintFailureResult(printFailureResult);

            NotifyFailureToListener(listener, printFailureResult);
        }

        private void NotifySuccessToListener(IPrintResultListener listener, PrintResult printResult)
        {
            // Synchronous call, so an exception thrown by OnSuccess propagates up through
            // HandlePrint and Handle to their caller.
            listener.OnSuccess(printResult);
        }

        private static void NotifyFailureToListener(IPrintResultListener listener, PrintFailureResult printFailureResult)
        {
            // Also synchronous, for both HandlePrint and NotifyFailureResult, so a slow listener
            // holds up whichever thread called them.
            listener.OnFailure(printFailureResult);
        }
    }
}
