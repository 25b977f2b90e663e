/*
 * Hands a print request from a terminal to the print listener registered in the session. Handle
 * checks the session for a listener, converts the transport PrintOutput and header into
 * PrintRequestData, logs it, and calls the listener on a new thread together with the print
 * receiver given at construction. Without a listener the request is only logged as an error. Bad
 * input is handled unevenly: an unknown document qualifier throws, while an unsupported or unknown
 * output format only logs and leaves the format null.
 */
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Exceptions;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using System;
using System.Threading;
using Ixdara.Vim.Internal.Util;
using NLog;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Request
{
    internal class PrintRequestHandler
    {
        static readonly Logger logger = LogManager.GetLogger(typeof(PrintRequestHandler).ToString());
        private readonly IPrintReceiver printReceiver;
        private readonly EpasSession epasSession;

        public PrintRequestHandler(IPrintReceiver printReceiver, EpasSession epasSession)
        {
            this.printReceiver = printReceiver;
            this.epasSession = epasSession;
        }

        public void Handle(PrintRequest request, MessageHeader header)
        {
            // Checked first, so no conversion happens when no listener can take the request.
            if (!HasPrintRequestListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received PrintRequest. No PrintRequestListener available", header.POIID, header.SaleID);
                return;
            }

            IPrintRequestListener printResultListener = GetPrintRequestListener();
            HandlePrint(printResultListener, request, header);
        }

        private bool HasPrintRequestListener()
        {
            return epasSession.HasListener<IPrintRequestListener>();
        }

        private IPrintRequestListener GetPrintRequestListener()
        {
            return epasSession.GetListener<IPrintRequestListener>();
        }

        private void HandlePrint(IPrintRequestListener listener, PrintRequest request, MessageHeader messageHeader)
        {
            PrintRequestData requestData = CreatePrintRequestData(request.PrintOutput, messageHeader);
            LogPrintRequestData(requestData);
            NotifyPrintRequestOnNewThread(listener, requestData);
        }

        private void NotifyPrintRequestOnNewThread(IPrintRequestListener listener, PrintRequestData requestData)
        {
            // The listener runs on its own thread, so Handle returns before printing is dealt
            // with; exceptions from the listener are not caught here.
            Thread thread = new Thread(() => {
                listener.OnPrintRequest(requestData, printReceiver);
            });
            thread.Start();
        }

        private PrintRequestData CreatePrintRequestData(PrintOutput printOutput, MessageHeader header)
        {
            PrintRequestData.Builder builder = new PrintRequestData.Builder();
            builder.EcrId(header.SaleID);
            builder.TerminalId(header.POIID);
            builder.DocumentType(ToDocumentType(printOutput.DocumentQualifier, header));
            builder.IntegratedPrint(printOutput.IntegratedPrintFlag ?? false);
            builder.SignatureRequired(printOutput.RequiredSignatureFlag ?? false);
            builder.Content(ToContent(printOutput.OutputContent, header));
            return builder.Build();
        }

        /// <summary>
        /// Format, text and predefined content are converted independently; a null format from
        /// ToFormatType is still passed to the builder, so the content is built without a format
        /// instead of being rejected.
        /// </summary>
        private PrintContent ToContent(OutputContent outputContent, MessageHeader header)
        {
            PrintContent.Builder builder = new PrintContent.Builder();
            builder.Format(ToFormatType(outputContent.OutputFormat, header));
            builder.Text(TypeConversionUtil.ToContentText(outputContent.OutputText));
            builder.Predefined(TypeConversionUtil.ToContentPredefined(outputContent.PredefinedContent));
            return builder.Build();
        }

        /// <summary>
        /// Text maps to Text and MessageRef to Predefined. XHTML and BarCode are recognised but
        /// return null with an "Unsupported" log, and any other value also ends at the final return
        /// null, only with an "Illegal" log.
        /// </summary>
        private PrintFormatType? ToFormatType(OutputFormat outputFormat, MessageHeader header)
        {
            switch (outputFormat)
            {
                case OutputFormat.Text:
                    return PrintFormatType.Text;

                case OutputFormat.MessageRef:
                    return PrintFormatType.Predefined;

                case OutputFormat.XHTML:
                case OutputFormat.BarCode:
                    logger.Error("TerminalId:{0} EcrId:{1} Unsupported OutputFormat for PrintRequest:{2}", header.POIID, header.SaleID, outputFormat);
                    return null;

                default:
                    logger.Error("TerminalId:{0} EcrId:{1} Illegal OutputFormat for PrintRequest:{2}", header.POIID, header.SaleID, outputFormat);
                    break;
            }

            return null;
        }

        /// <summary>
        /// Unlike the output format, there is no null fallback here: the three listed qualifiers
        /// map one to one, and anything else is logged and thrown.
        /// </summary>
        private DocumentType ToDocumentType(DocumentQualifier documentQualifier, MessageHeader header)
        {
            switch (documentQualifier)
            {
                case DocumentQualifier.CashierReceipt:
                    return DocumentType.CashierReceipt;

                case DocumentQualifier.CustomerReceipt:
                    return DocumentType.CustomerReceipt;

                case DocumentQualifier.Document:
                    return DocumentType.Document;

                default:
                    string exceptionMessage = string.Format("TerminalId:{0} EcrId:{1} Unsupported DocumentQualifier for PrintRequest:{2}", header.POIID, header.SaleID, documentQualifier);
                    logger.Error(exceptionMessage);
                    throw new ArgumentException(exceptionMessage);
            }
        }

        private void LogPrintRequestData(PrintRequestData data)
        {
            logger.Info("TerminalId:{0} EcrId:{1} PrintRequest: {2}", data.TerminalId, data.EcrId, data);
        }
    }
}
