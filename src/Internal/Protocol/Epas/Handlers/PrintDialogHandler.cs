/*
 * Sends a list of print elements to the terminal as a series of device print requests and reports
 * one overall result to the caller's listener. StartHandling sends the first batch, and each
 * OnSuccess callback sends the next batch until every element has been sent. Consecutive text
 * elements go together in one request, and any other element goes alone. The shared index
 * currentPrintElementIndex marks the first element not yet sent. Success, failure or timeout of
 * the last request forwards the result to ecrResultListener and ends the session's device
 * dialogue.
 */
using System.Collections.Generic;
using System.Threading;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Print;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers
{
    internal class PrintDialogHandler : IPrintResultListener, ITimeoutListener, IResultListener
    {
        private readonly PrintParameters printParameters;
        private readonly Api.TerminalInformation.TerminalInformation terminalInformation;
        private readonly EpasSession session;
        private readonly EpasProtocolEventQueue eventQueue;
        /// <summary>
        /// Receives the final outcome; results of intermediate batches are not forwarded to it.
        /// </summary>
        private readonly IPrintResultListener ecrResultListener;

        /// <summary>
        /// Index of the first element not yet sent. It is advanced when a batch is taken, before
        /// that batch is sent, so OnSuccess can compare it with the element count to decide whether
        /// more remain.
        /// </summary>
        private int currentPrintElementIndex;
        private static readonly Logger logger =
            LogManager.GetLogger(typeof(PrintDialogHandler).ToString());

        public PrintDialogHandler(PrintParameters printParameters, Api.TerminalInformation.TerminalInformation terminalInformation, EpasSession session,
            EpasProtocolEventQueue eventQueue, IPrintResultListener ecrResultListener)
        {
            this.printParameters = printParameters;
            this.terminalInformation = terminalInformation;
            this.session = session;
            this.eventQueue = eventQueue;
            this.ecrResultListener = ecrResultListener;
        }

        public void StartHandling()
        {
            logger.Debug("Print dialog: start, elements: {0}", printParameters.PrintElements.Count);
            // Starting at zero means StartHandling sends from the beginning of the element list.
            currentPrintElementIndex = 0;
            SendNextPrintRequest();
        }

        private void SendNextPrintRequest()
        {
            logger.Debug("Print dialog: next request, element index: {0}", currentPrintElementIndex);
            List<PrintElement> elementsToPrint = GetPrintElementsToProcess();
            SendPrintRequest(printParameters.EcrId, elementsToPrint);
        }

        /// <summary>
        /// Cuts the next batch from the list and advances the index past it. For example, with
        /// [Text, Text, X, Text], where X is not a text element, successive calls return [Text,
        /// Text], then [X], then [Text].
        /// </summary>
        private List<PrintElement> GetPrintElementsToProcess()
        {
            List<PrintElement> printElements = printParameters.PrintElements;
            int numberOfPrintElementsToProcess = GetNumberofPrintElementsToProcess(printElements.GetRange(currentPrintElementIndex, printElements.Count - currentPrintElementIndex));
            List<PrintElement> printElementsToProcess = printElements.GetRange(currentPrintElementIndex, numberOfPrintElementsToProcess);
            currentPrintElementIndex += numberOfPrintElementsToProcess;
            return printElementsToProcess;
        }

        /// <summary>
        /// A non-text element is always sent alone, and a text element pulls in every text element
        /// that directly follows it. This expects at least one element in subList, because
        /// subList[0] is read without a check. The comparison is on the exact runtime type, so
        /// subclasses of TextPrintElement end a text run.
        /// </summary>
        private int GetNumberofPrintElementsToProcess(List<PrintElement> subList)
        {
            int numberOfElementsToProcess = 1;
            if (subList[0].GetType() == typeof(TextPrintElement))
            {
                while (numberOfElementsToProcess < subList.Count && subList[numberOfElementsToProcess].GetType() == typeof(TextPrintElement))
                    numberOfElementsToProcess++;
            }
            return numberOfElementsToProcess;
        }

        private void SendPrintRequest(string ecrId, List<PrintElement> printElements)
        {
            SaleToPOIRequest request = CreatePrintRequest(ecrId, printElements);
            // The session records the request and this handler as its result listener before the
            // request is queued.
            SetDeviceRequestInProgress(request, this);
            DefaultDeviceTimeoutHandler timeoutListener = CreateDefaultDeviceTimeoutHandler(session, this);
            SendRequest(request, ProtocolMessageType.Device, timeoutListener);
        }

        private SaleToPOIRequest CreatePrintRequest(string ecrId, List<PrintElement> printElements)
        {
            PrintRequestCreator requestCreator = new PrintRequestCreator(terminalInformation);
            return requestCreator.CreatePrintRequestMessage(ecrId, printElements);
        }

        private void SetDeviceRequestInProgress(SaleToPOIRequest request, IResultListener resultListener)
        {
            session.StartSaleDeviceDialogue(request, resultListener);
        }

        private DefaultDeviceTimeoutHandler CreateDefaultDeviceTimeoutHandler(EpasSession session, ITimeoutListener resultListener)
        {
            return new DefaultDeviceTimeoutHandler(session, resultListener);
        }

        private void SendRequest(SaleToPOIRequest request, ProtocolMessageType type, ITimeoutListener timeoutListener)
        {
            eventQueue.SendRequest(request, type, EpasSession.DefaultTimeOutInSeconds, timeoutListener);
        }

        /// <summary>
        /// An intermediate success only triggers the next batch. Only the result of the last batch
        /// reaches ecrResultListener.
        /// </summary>
        public void OnSuccess(PrintResult result)
        {
            if (MorePrintElementToProcess())
                SendNextPrintRequest();
            else
            {
                logger.Debug("Print dialog: success");
                // The listener runs on its own thread, and the device dialogue is ended straight
                // afterwards without waiting for the listener.
                NotifySuccessToListenerOnNewThread(ecrResultListener, result);
                session.EndSaleDeviceDialogue();
            }
        }

        private bool MorePrintElementToProcess()
        {
            return currentPrintElementIndex < printParameters.PrintElements.Count;
        }

        /// <summary>
        /// A failure on any batch stops the dialogue, so the remaining elements are not sent.
        /// </summary>
        public void OnFailure(PrintFailureResult result)
        {
            logger.Debug("Print dialog: failed");
            NotifyFailureToListenerOnNewThread(ecrResultListener, result);
            session.EndSaleDeviceDialogue();
        }

        public void OnTimeout(TimeoutReason reason)
        {
            logger.Debug("Print dialog: timeout");
            // Unlike success and failure, the timeout is passed to the listener on the current
            // thread, before the dialogue ends.
            ecrResultListener.OnTimeout(reason);
            session.EndSaleDeviceDialogue();
        }

        private void NotifySuccessToListenerOnNewThread(IPrintResultListener listener, PrintResult cardInfoResult)
        {
            new Thread(() => listener.OnSuccess(cardInfoResult)).Start();
        }

        private static void NotifyFailureToListenerOnNewThread(IPrintResultListener listener, PrintFailureResult cardInfoFailureResult)
        {
            new Thread(() => listener.OnFailure(cardInfoFailureResult)).Start();
        }
    }
}
