/*
 * Drives a print dialogue that splits the caller's print elements into successive print requests
 * to the terminal, one batch per round trip. A run of consecutive TextPrintElements goes into a
 * single request, and any other element is sent alone. Each request registers this object as the
 * session's device-dialogue listener and starts a device timeout. OnSuccess sends the next batch
 * until all elements are used, then ends the device dialogue and reports to the ECR listener on a
 * new thread. Failure ends the dialogue at once. StartHandling must be called first, and
 * PrintElements must be non-empty because batch sizing reads the first remaining element.
 */
using System.Collections.Generic;
using System.Threading;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Print;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Handlers
{
    internal class NexoPrintDialogueHandler : IPrintResultListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(NexoPrintDialogueHandler).ToString());
        private readonly PrintParameters printParameters;
        private readonly TerminalInformation terminalInformation;
        private readonly NexoSession session;
        private readonly NexoMessageEnvelopeConverter messageConverter;
        private readonly IProtocolSender sender;
        private readonly IPrintResultListener ecrResultListener;
        /// <summary>
        /// Index of the first element not yet sent. It advances when a batch is taken, before that
        /// batch is sent.
        /// </summary>
        private int currentPrintElementIndex;

        public NexoPrintDialogueHandler(PrintParameters printParameters, TerminalInformation terminalInformation,
            NexoSession session, NexoMessageEnvelopeConverter messageConverter, IProtocolSender sender,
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
            // Resetting to 0 makes a new dialogue start from the first element.
            currentPrintElementIndex = 0;
            SendNextPrintRequest();
        }

        private void SendNextPrintRequest()
        {
            logger.Debug("Print dialogue: next request, element index: {0}", currentPrintElementIndex);

            var printElementsToProcess = GetPrintElementsToProcess();

            SendPrintRequest(printParameters.EcrId, printElementsToProcess);
        }

        private List<PrintElement> GetPrintElementsToProcess()
        {
            List<PrintElement> allPrintElements = printParameters.PrintElements;
            // The remaining tail from the current index decides the batch size. Example: for
            // [Text, Text, non-text, Text], the first batch is elements 0–1 and the index becomes
            // 2. The next batch is the non-text element alone and the index becomes 3. The last
            // batch is the final text and the index becomes 4, which equals Count.
            int rangeSize = GetNumberofPrintElementsToProcess(allPrintElements.GetRange(index: currentPrintElementIndex,count: allPrintElements.Count - currentPrintElementIndex));
            List<PrintElement> printElementsToProcess = allPrintElements.GetRange(index: currentPrintElementIndex, count: rangeSize);
            currentPrintElementIndex += rangeSize;
            return printElementsToProcess;
        }

        private int GetNumberofPrintElementsToProcess(List<PrintElement> subList)
        {
            // The size starts at 1, so the first remaining element is always taken even when it is
            // not text. The loop only extends a batch that begins with text, and it stops at the
            // first non-text element.
            int size = 1;
            if (subList[0] is TextPrintElement)
            {
                for (; size < subList.Count && subList[size] is TextPrintElement; ++size) /* empty loop */ ;
            }
            return size;
        }

        private void SendPrintRequest(string ecrId, List<PrintElement> printElements)
        {
            NexoSaleToPOIRequest request = PrintRequestCreator.CreatePrintRequestMessageNexo(terminalInformation, ecrId, printElements);

            // The session records the request and this listener before the message goes out, so
            // the dialogue is already in place when the terminal replies.
            SetDeviceRequestInProgress(request, this);

            string nexoJson = messageConverter.ConvertRequestToJson(request);

            ITimeoutListener timeoutHandler = new DefaultDeviceTimeoutHandler(session, this);
            // Each batch gets its own device timeout of NexoSession.DefaultTimeOutInSeconds, keyed
            // by the ECR id. Its DefaultDeviceTimeoutHandler points back at this object.
            ProtocolTimeout timeout = NexoProtocolHandler.CreateProtocolTimeout(ProtocolMessageType.Device, NexoSession.DefaultTimeOutInSeconds, timeoutHandler, ecrId);
            sender.SendMessage(nexoJson, timeout);
        }

        private void SetDeviceRequestInProgress(NexoSaleToPOIRequest request, IResultListener resultListener)
        {
			session.StartDeviceDialogue(request, resultListener);
        }

        /// <summary>
        /// Intermediate batch results are not forwarded. Only the result for the last batch reaches
        /// the ECR listener. The device dialogue is not ended between batches; each new request
        /// calls StartDeviceDialogue again.
        /// </summary>
        public void OnSuccess(PrintResult result)
        {
            if (MorePrintElementToProcess())
            {
                SendNextPrintRequest();
                return;
            }
            LogPrintResult(result);
            session.EndDeviceDialogue();
            // Notifying on a new thread keeps the ECR listener's code off the thread that
            // delivered the terminal's result.
            NotifySuccessOnNewThread(ecrResultListener, result);
        }

        private bool MorePrintElementToProcess()
        {
            return currentPrintElementIndex < printParameters.PrintElements.Count;
        }

        /// <summary>
        /// A failure in any batch stops the dialogue, and the remaining elements are not sent.
        /// </summary>
        public void OnFailure(PrintFailureResult result)
        {
            LogPrintFailureResult(result);
            session.EndDeviceDialogue();
            NotifyFailureOnNewThread(ecrResultListener, result);
        }

        /// <summary>
        /// Unlike success and failure, the timeout is passed to the ECR listener on the calling
        /// thread.
        /// </summary>
        public void OnTimeout(TimeoutReason reason)
        {
            logger.Debug("Print dialogue: timeout");
            session.EndDeviceDialogue();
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
            new Thread(() => listener.OnSuccess(cardInfoResult)).Start();
        }

        private static void NotifyFailureOnNewThread(IPrintResultListener listener, PrintFailureResult cardInfoFailureResult)
        {
            new Thread(() => listener.OnFailure(cardInfoFailureResult)).Start();
        }
    }
}
