/*
 * Drives a NEXO print job by sending the element list to the terminal as successive device
 * requests. Consecutive TextPrintElement items are merged into one request, and every other
 * element is sent on its own. Before each send, the handler registers with the session as the
 * result listener. Each success callback then either sends the next batch or, after the last one,
 * closes the device dialogue and passes the final result on. A failure or timeout ends the
 * dialogue at once and goes straight to the caller's listener.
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
using Ixdara.Vim.Internal.Protocol.Nexo.Json;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Handlers
{
    class NexoPrintDialogHandler : IPrintResultListener, ITimeoutListener, IResultListener
    {
        private readonly PrintParameters printParameters;
        private readonly TerminalInformation terminalInformation;
        private readonly NexoSession session;
        private readonly IProtocolSender sender;
        /// <summary>
        /// The listener only ever sees the overall outcome; results of earlier batches are not
        /// forwarded.
        /// </summary>
        private readonly IPrintResultListener ecrResultListener;
        /// <summary>
        /// Position of the next unsent element. It moves forward as soon as a batch is taken, so by
        /// the time OnSuccess runs it already lies past the confirmed batch.
        /// </summary>
        private int currentPrintElementIndex;

        public void StartHandling()
        {
            logger.Debug("Print dialog: start, elements: {0}", printParameters.PrintElements.Count);
            // The walk starts from the first element. The list must not be empty, since batching
            // reads the first remaining element.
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
            // The sublist starts at the current position; with 5 elements and index 3 this is
            // GetRange(3, 2).
            var subListSizeToProcess = GetNumberofPrintElementsToProcess(printElements.GetRange(currentPrintElementIndex, (printElements.Count- currentPrintElementIndex)));
            var printElementsToProcess = printElements.GetRange(currentPrintElementIndex, subListSizeToProcess);
            // Example: [Image, Text, Text] yields [Image] (index 0 to 1), then [Text, Text] (1 to
            // 3), and MorePrintElementToProcess becomes false.
            currentPrintElementIndex = currentPrintElementIndex + subListSizeToProcess;
            return printElementsToProcess;
        }

        private int GetNumberofPrintElementsToProcess(List<PrintElement> subList)
        {
            var size = 1; //image
            //below logic to find number of consecutive text print elements. These will be processed as one print request.
            if(subList[0].GetType() == typeof(TextPrintElement)) {
                for (; size < subList.Count; size++) {
                    if (subList[size].GetType() != typeof(TextPrintElement)) {
                        break;
                    }
                }
            }
            return size;
        }

        private void SendPrintRequest(string ecrId, List<PrintElement> printElements)
        {
            var request = PrintRequestCreator.CreatePrintRequestMessageNexo(terminalInformation, ecrId, printElements);
            // Registering the handler before sending means the session already knows whom to
            // notify when the terminal responds.
            SetDeviceRequestInProgress(request, this);
            var requestJson = NexoMessageEnvelopeConverter.ConvertRequestToJson(request);
            var nonActioningTimeoutListener = new DefaultDeviceTimeoutHandler(session, this);
            // Every batch starts a fresh device timeout of NexoSession.DefaultTimeOutInSeconds
            // tied to the ECR id.
            var timeout = NexoProtocolHandler.CreateProtocolTimeout(ProtocolMessageType.Device, NexoSession.DefaultTimeOutInSeconds, nonActioningTimeoutListener, ecrId);
            sender.SendMessage(requestJson, timeout);
        }

        private void SetDeviceRequestInProgress(NexoSaleToPOIRequest request, IResultListener resultListener)
        {
            session.StartDeviceDialogue(request, resultListener);
        }

        public void OnSuccess(PrintResult result)
        {
            // Results from batches that are not the last are discarded; only the final one is
            // logged and forwarded.
            if (MorePrintElementToProcess())
            {
                SendNextPrintRequest();
            }
            else
            {
                LogPrintResult(result);
                session.EndDeviceDialogue();
                // Outcomes are passed on from a new thread, keeping the caller's listener off the
                // thread that handled the terminal's reply.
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
            // A timeout, unlike success or failure, reaches the caller on the current thread.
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

        private static readonly Logger logger = LogManager.GetLogger(typeof(NexoPrintDialogHandler).ToString());

        public NexoPrintDialogHandler(PrintParameters printParameters, TerminalInformation terminalInformation, NexoSession session, IProtocolSender sender,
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
