/*
 * Dispatches a print job to the terminal as a series of device requests and reports one overall
 * outcome to the ECR listener. Consecutive text elements are grouped into one request, and every
 * other element is sent on its own. StartHandling sends the first batch. Each OnSuccess then sends
 * the next batch until all elements are consumed, after which the device dialogue is ended and the
 * listener is notified. OnFailure and OnTimeout end the dialogue at once. Before sending, each
 * request registers this handler as the session's device result listener and attaches a 60-second
 * device timeout.
 */
using System.Collections.Generic;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Print;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Gpa.Json;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Handlers;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Handlers
{
    internal class GpaPrintDialogueHandler : IPrintResultListener, ITimeoutListener, IResultListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(GpaPrintDialogueHandler).ToString());

        private readonly PrintParameters printParameters;

        private readonly TerminalInformation terminalInformation;

        private readonly GpaSession session;

        private readonly GpaMessageEnvelopeConverter messageConverter;

        private readonly IProtocolSender sender;

        private readonly IPrintResultListener ecrResultListener;

        /// <summary>
        /// Position of the first element not yet sent. It is advanced when a batch is selected,
        /// before the request goes out, so after the last batch it equals the element count.
        /// </summary>
        private int currentPrintElementIndex;

        public GpaPrintDialogueHandler(
            PrintParameters printParameters,
            TerminalInformation terminalInformation,
            GpaSession session,
            GpaMessageEnvelopeConverter messageConverter,
            IProtocolSender sender,
            IPrintResultListener ecrResultListener)
        {
            this.printParameters = printParameters;
            this.terminalInformation = terminalInformation;
            this.session = session;
            this.messageConverter = messageConverter;
            this.sender = sender;
            this.ecrResultListener = ecrResultListener;
        }

        public void StartHandling()
        {
            logger.Debug("Print dialogue: start, elements: {0}", printParameters.PrintElements.Count);
            // Expects at least one print element, because GetNumberofPrintElementsToProcess reads
            // the first entry of the remaining list.
            currentPrintElementIndex = 0;
            SendNextPrintRequest();
        }

        private void SendNextPrintRequest()
        {
            logger.Debug("Print dialogue: next request, element index: {0}", currentPrintElementIndex);

            List<PrintElement> printElementsToProcess = GetPrintElementsToProcess();

            SendPrintRequest(printParameters.EcrId, printElementsToProcess);
        }

        private List<PrintElement> GetPrintElementsToProcess()
        {
            List<PrintElement> printElements = printParameters.PrintElements;

            // The remaining elements decide the batch size. For example, [Text, Text, Image, Text]
            // gives batches of 2, 1 and 1, and the index moves 0→2→3→4, so three requests are
            // sent.
            int numElementsToTake = GetNumberofPrintElementsToProcess(printElements.GetRange(
                currentPrintElementIndex,
                printElements.Count - currentPrintElementIndex));

            List<PrintElement> printElementsToProcess = printElements.GetRange(currentPrintElementIndex, numElementsToTake);
            currentPrintElementIndex += numElementsToTake;

            return printElementsToProcess;
        }

        private int GetNumberofPrintElementsToProcess(List<PrintElement> subList)
        {
            // Starts at 1, so the first remaining element is always taken whatever its type. Only
            // a leading text element extends the batch, and only over the text elements that
            // follow it directly.
            int elementsTaken = 1;
            if (subList[0] is TextPrintElement)
            {
                for (; elementsTaken < subList.Count && subList[elementsTaken] is TextPrintElement; elementsTaken++)
                {
                }
            }

            return elementsTaken;
        }

        private void SendPrintRequest(string ecrId, List<PrintElement> printElements)
        {
            GpaSaleToPOIRequest printRequest = PrintRequestCreator.CreatePrintRequestMessageGpa(
                terminalInformation,
                ecrId,
                printElements);

            // Registers this handler with the session before the message is sent, so the
            // terminal's reply is routed back to OnSuccess or OnFailure.
            SetDeviceRequestInProgress(printRequest, this);

            string printRequestJson = messageConverter.ConvertRequestToJson(printRequest);

            // A fresh timeout handler is built for each batch and given the session and this
            // handler. Each request gets its own 60-second device timeout.
            ITimeoutListener timeoutListener = new DefaultDeviceTimeoutHandler(session, this);

            ProtocolTimeout timeout = GpaProtocolHandler.CreateProtocolTimeout(
                ProtocolMessageType.Device,
                60,
                timeoutListener,
                ecrId);

            sender.SendMessage(printRequestJson, timeout);
        }

        private void SetDeviceRequestInProgress(GpaSaleToPOIRequest request, IResultListener resultListener)
        {
            session.StartDeviceDialogue(request, resultListener);
        }

        public void OnSuccess(PrintResult result)
        {
            // Results of intermediate batches are not forwarded. Only the result of the last batch
            // reaches the ECR listener.
            if (MorePrintElementToProcess())
            {
                SendNextPrintRequest();
                return;
            }

            LogPrintResult(result);

            // The dialogue is ended before the listener is notified, so the listener sees the
            // session without this device dialogue.
            session.EndDeviceDialogue();

            // The listener is called on a separate new thread rather than the thread that
            // delivered the result.
            NotifySuccessOnNewThread(ecrResultListener, result);
        }

        private bool MorePrintElementToProcess()
        {
            return currentPrintElementIndex < printParameters.PrintElements.Count;
        }

        public void OnFailure(PrintFailureResult result)
        {
            LogPrintFailureResult(result);

            session.EndDeviceDialogue();

            // As with success, the failure is delivered on a new thread after the dialogue ends.
            // Any remaining elements are not sent.
            NotifyFailureOnNewThread(ecrResultListener, result);
        }

        public void OnTimeout(TimeoutReason reason)
        {
            logger.Debug("Print dialogue: timeout");

            session.EndDeviceDialogue();

            // Unlike success and failure, the timeout is forwarded on the calling thread.
            ecrResultListener.OnTimeout(reason);
        }

        private void LogPrintResult(PrintResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Print dialogue success: {2}", result.TerminalId, result.EcrId, result);
        }

        private void LogPrintFailureResult(PrintFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Print dialogue failure: {2}", result.TerminalId, result.EcrId, result);
        }

        private void NotifySuccessOnNewThread(IPrintResultListener listener, PrintResult cardInfoResult)
        {
            new System.Threading.Thread(() =>
            {
                listener.OnSuccess(cardInfoResult);
            }).Start();
        }

        private static void NotifyFailureOnNewThread(
            Api.Listeners.IPrintResultListener listener,
            PrintFailureResult cardInfoFailureResult)
        {
            new System.Threading.Thread(() =>
            {
                listener.OnFailure(cardInfoFailureResult);
            }).Start();
        }
    }
}
