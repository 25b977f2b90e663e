/*
 * Sends a print job to a terminal over EPAS as a chain of device requests, one request at a time.
 * The element list is cut into batches: each run of consecutive TextPrintElement items becomes one
 * request, and every other element is sent alone. Each request registers this handler with the
 * session before it is sent, and each OnSuccess sends the next batch until the list is used up.
 * Only the last batch's result, a failure or a timeout reaches the caller's listener, and each of
 * those first ends the session's device dialogue.
 */
using NLog;
using System.Collections.Generic;
using System.Threading;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Print;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers
{
    class EpasPrintDialogHandler : IPrintResultListener, ITimeoutListener, IResultListener
    {
        private readonly PrintParameters printParameters;
        private readonly TerminalInformation terminalInformation;
        private readonly EpasSession session;
        private readonly IProtocolSender sender;
        /// <summary>
        /// The caller's listener receives only the final outcome, never the results of intermediate
        /// batches.
        /// </summary>
        private readonly IPrintResultListener ecrResultListener;
        /// <summary>
        /// Index of the first element not yet sent. It advances when a batch is taken, before that
        /// batch's request goes out, so in OnSuccess it already points past the batch just
        /// confirmed.
        /// </summary>
        private int currentPrintElementIndex;

        public void StartHandling()
        {
            logger.Debug("Print dialog: start, elements: {0}", printParameters.PrintElements.Count);
            // Resetting to 0 walks the list from the front. At least one element is expected,
            // because batching reads the first remaining element.
            currentPrintElementIndex = 0;
            SendNextPrintRequest();
        }

        private void SendNextPrintRequest()
        {
            logger.Debug("Print dialog: next request, element index: {0}", currentPrintElementIndex);
            var printElementsToProcess = GetPrintElementsToProcess();
            SendPrintRequest(printParameters.EcrId, printElementsToProcess);
        }

        private List<PrintElement> GetPrintElementsToProcess()
        {
            var printElements = printParameters.PrintElements;
            // Only the remaining tail is passed in, so batching looks from the current position.
            // For 4 elements at index 2 this is GetRange(2, 2).
            var subListSizeToProcess = GetNumberofPrintElementsToProcess(printElements.GetRange(currentPrintElementIndex, (printElements.Count - currentPrintElementIndex)));
            var printElementsToProcess = printElements.GetRange(currentPrintElementIndex, subListSizeToProcess);
            // For [Text, Text, Image, Text] the batches are [Text, Text] (index 0 to 2), then
            // [Image] (2 to 3), then [Text] (3 to 4).
            currentPrintElementIndex = currentPrintElementIndex + subListSizeToProcess;
            return printElementsToProcess;
        }

        private int GetNumberofPrintElementsToProcess(List<PrintElement> subList)
        {
            var size = 1; //image
                          //below logic to find number of consecutive text print elements. These will be processed as one print request.
            if (subList[0].GetType() == typeof(TextPrintElement))
            {
                for (; size < subList.Count; size++)
                {
                    if (subList[size].GetType() != typeof(TextPrintElement))
                    {
                        break;
                    }
                }
            }
            return size;
        }

        private void SendPrintRequest(string ecrId, List<PrintElement> printElements)
        {
            var request = PrintRequestCreator.CreatePrintRequestMessageEpas(terminalInformation, ecrId, printElements);
            // The session gets this handler as the result listener before the message is sent, so
            // the listener is already in place when the terminal answers.
            SetDeviceRequestInProgress(request, this);
            var requestJson = EpasMessageEnvelopeConverter.ConvertRequestToJson(request);
            var nonActioningTimeoutListener = new DefaultDeviceTimeoutHandler(session, this);
            // Each batch gets its own device timeout of EpasSession.DefaultTimeOutInSeconds,
            // tagged with the ECR id.
            var timeout = EpasProtocolHandler.CreateProtocolTimeout(ProtocolMessageType.Device, EpasSession.DefaultTimeOutInSeconds, nonActioningTimeoutListener, ecrId);
            sender.SendMessage(requestJson, timeout);
        }

        private void SetDeviceRequestInProgress(EpasSaleToPOIRequest request, IResultListener resultListener)
        {
            session.StartDeviceDialogue(request, resultListener);
        }

        public void OnSuccess(PrintResult result)
        {
            // An intermediate batch's result is dropped here. Only the final batch's result is
            // logged and passed on.
            if (MorePrintElementToProcess())
            {
                SendNextPrintRequest();
            }
            else
            {
                LogPrintResult(result);
                session.EndDeviceDialogue();
                // Success and failure are delivered on a new thread, so the caller's listener does
                // not run on the thread that delivered the terminal's response.
                NotifySuccessOnNewThread(ecrResultListener, result);
            }
        }

        private bool MorePrintElementToProcess()
        {
            return currentPrintElementIndex < printParameters.PrintElements.Count;
        }

        public void OnFailure(PrintFailureResult result)
        {
            LogPrintFailureResult(result);
            session.EndDeviceDialogue();
            NotifyFailureOnNewThread(ecrResultListener, result);
        }

        public void OnTimeout(TimeoutReason reason)
        {
            logger.Debug("Print dialog: timeout");
            session.EndDeviceDialogue();
            // Unlike success and failure, a timeout is forwarded on the calling thread.
            ecrResultListener.OnTimeout(reason);
        }

        private void LogPrintResult(PrintResult result)
        {
            logger.Info("TerminalId: {0} EcrId:{1} Print dialog success: {2}", result.TerminalId, result.EcrId, result);
        }

        private void LogPrintFailureResult(PrintFailureResult result)
        {
            logger.Info("TerminalId: {0} EcrId: {1} Print dialog failure: {2}", result.TerminalId, result.EcrId, result);
        }

        private void NotifySuccessOnNewThread(IPrintResultListener listener, PrintResult cardInfoResult)
        {
            new Thread(() => listener.OnSuccess(cardInfoResult)).Start();
        }

        private static void NotifyFailureOnNewThread(IPrintResultListener listener, PrintFailureResult cardInfoFailureResult)
        {
            new Thread(() => listener.OnFailure(cardInfoFailureResult)).Start();
        }

        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasPrintDialogHandler).ToString());

        public EpasPrintDialogHandler(PrintParameters printParameters, TerminalInformation terminalInformation, EpasSession session, IProtocolSender sender,
            IPrintResultListener ecrResultListener)
        {
            this.printParameters = printParameters;
            this.terminalInformation = terminalInformation;
            this.session = session;
            this.sender = sender;
            this.ecrResultListener = ecrResultListener;
        }
    }
}
