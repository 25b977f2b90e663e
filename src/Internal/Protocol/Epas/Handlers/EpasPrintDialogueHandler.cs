/*
 * Sends a print job to the terminal in batches and reports one final outcome to the caller.
 * StartHandling resets the position and sends the first batch. Each OnSuccess callback either
 * sends the next batch or, after the last one, ends the session's device dialogue and notifies the
 * caller. A run of consecutive text elements goes out as one request, while any other element is
 * sent alone. A failure or timeout on any batch ends the dialogue right away and passes the
 * outcome on.
 */
using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Print;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using NLog;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers
{
    internal class EpasPrintDialogueHandler : IPrintResultListener, ITimeoutListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasPrintDialogueHandler).ToString());
        private readonly PrintParameters printParameters;
        private readonly TerminalInformation terminalInformation;
        private readonly EpasSession session;
        private readonly EpasMessageEnvelopeConverter messageConverter;
        private readonly IProtocolSender sender;
        /// <summary>
        /// Receives only the final outcome of the whole print job, never one result per batch.
        /// </summary>
        private readonly IPrintResultListener ecrResultListener;

        /// <summary>
        /// Index of the first element not yet sent; it moves forward when a batch is chosen, not
        /// when the terminal confirms it.
        /// </summary>
        private int currentPrintElementIndex;

        public EpasPrintDialogueHandler(PrintParameters printParameters, TerminalInformation terminalInformation, EpasSession session,
            EpasMessageEnvelopeConverter messageConverter, IProtocolSender sender, IPrintResultListener ecrResultListener)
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

            // StartHandling needs a non-empty PrintElements, because batch sizing reads the first
            // remaining element without a check.
            currentPrintElementIndex = 0;
            
            SendNextPrintRequest();
        }

        private void SendNextPrintRequest()
        {
            logger.Debug("Print dialogue: next request, element index: {0}", currentPrintElementIndex);

            var printElementsList = GetPrintElementsToProcess();

            SendPrintRequest(printParameters.EcrId, printElementsList);
        }

        private List<PrintElement> GetPrintElementsToProcess()
        {
            var allPrintElementsList = printParameters.PrintElements;

            // The remaining list is used only to size the batch. With 5 elements and index 2, it
            // holds elements 2..4.
            var remainingPrintListCount = allPrintElementsList.Count - currentPrintElementIndex;
            var remainingPrintList = allPrintElementsList.GetRange(currentPrintElementIndex, remainingPrintListCount);
            var numberOfElementsToProcess = GetNumberofPrintElementsToProcess(remainingPrintList);

            var printElementsList = allPrintElementsList.GetRange(currentPrintElementIndex, numberOfElementsToProcess);

            // Moving the index before sending lets MorePrintElementToProcess decide in OnSuccess
            // whether another batch is due.
            currentPrintElementIndex += numberOfElementsToProcess;

            return printElementsList;
        }

        private int GetNumberofPrintElementsToProcess(List<PrintElement> subList)
        {
            var numberOfElementsToProcess = 1;

            var firstElement = subList[0];
            // Example: Text, Text, non-text, Text gives batches of 2, 1 and 1. The index goes
            // 0→2→3→4, and the dialogue finishes when it reaches the count of 4.
            if (firstElement is TextPrintElement)
            {
                while (numberOfElementsToProcess < subList.Count && subList[numberOfElementsToProcess] is TextPrintElement)
                    numberOfElementsToProcess++;
            }

            return numberOfElementsToProcess;
        }

        private void SendPrintRequest(string ecrId, List<PrintElement> printElements)
        {
            var request = PrintRequestCreator.CreatePrintRequestMessageEpas(terminalInformation, ecrId, printElements);

            // Each batch opens a new device dialogue with this handler as its result listener. The
            // dialogue is closed only after the last batch, or in OnFailure or OnTimeout.
            SetDeviceRequestInProgress(request, this);

            var json = messageConverter.ConvertRequestToJson(request);

            var timeoutListener = new DefaultDeviceTimeoutHandler(session, this);
            // Every batch gets the same default device timeout, created for this ECR id.
            var timeout = EpasProtocolHandler.CreateProtocolTimeout(ProtocolMessageType.Device, EpasSession.DefaultTimeOutInSeconds, timeoutListener, ecrId);
            sender.SendMessage(json, timeout);
        }

        private void SetDeviceRequestInProgress(EpasSaleToPOIRequest request, IResultListener resultListener)
        {
            session.StartDeviceDialogue(request, resultListener);
        }

        public void OnSuccess(PrintResult result)
        {
            // Results of earlier batches are dropped. Only the result for the last batch reaches
            // ecrResultListener.
            if (MorePrintElementToProcess())
            {
                SendNextPrintRequest();
            }
            else
            {
                LogPrintResult(result);

                session.EndDeviceDialogue();

                NotifySuccessOnNewThread(ecrResultListener, result);
            }
        }

        private bool MorePrintElementToProcess()
        {
            return currentPrintElementIndex < printParameters.PrintElements.Count;
        }

        public void OnFailure(PrintFailureResult result)
        {
            // A failure on any batch stops the job, and any elements not yet sent are never sent.
            LogPrintFailureResult(result);

            session.EndDeviceDialogue();

            NotifyFailureOnNewThread(ecrResultListener, result);
        }

        public void OnTimeout(TimeoutReason reason)
        {
            logger.Debug("Print dialogue: timeout");

            session.EndDeviceDialogue();

            // Unlike success and failure, the timeout is reported on the calling thread, not on a
            // new one.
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
            // The session's dialogue is already ended before this thread starts, so the listener
            // runs after the handler has released it.
            new System.Threading.Thread(() => { listener.OnSuccess(cardInfoResult); }).Start();
        }

        private static void NotifyFailureOnNewThread(IPrintResultListener listener, PrintFailureResult cardInfoFailureResult)
        {
            new System.Threading.Thread(() => { listener.OnFailure(cardInfoFailureResult); }).Start();
        }
    }
}
