/*
 * Turns an incoming print request message into a PrintRequestData object and passes it to the
 * ECR's registered print listener on a separate thread. Handle first checks the session for an
 * IPrintRequestListener, and HandlePrint then checks that the request has print output with
 * content; if either check fails, it logs an error and drops the message. Otherwise the header's
 * SaleID and POIID, the document qualifier, the two flags and the output content are copied
 * through builders, logged, and handed to the listener together with the print receiver.
 */
using NLog;
using System;
using System.Threading;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Protocol.Handlers.Request
{
	/// <summary>
	/// Handler for PrintRequest messages
	/// </summary>
    internal static class PrintRequestHandler
    {
        /// <summary>
        /// The logger is named after the class's full type name.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(PrintRequestHandler).ToString());

        public static void Handle(ISession session, MessageHeader header, PrintRequest request, IPrintReceiver printReceiver)
        {
            // The listener is fetched only after this check passes, so a session without one ends
            // in a logged error and a return, with nothing built or sent.
            if (!HasPrintRequestListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received PrintRequest. No PrintRequestListener available", header.POIID, header.SaleID);
                return;
            }

            IPrintRequestListener printRequestListener = GetPrintRequestListener(session);

            HandlePrint(header, request, printRequestListener, printReceiver);
        }


        private static bool HasPrintRequestListener(ISession session)
        {
            return session.HasListener<IPrintRequestListener>();
        }

        private static IPrintRequestListener GetPrintRequestListener(ISession session)
        {
            return session.GetListener<IPrintRequestListener>();
        }

        private static void HandlePrint(MessageHeader messageHeader, PrintRequest request, IPrintRequestListener listener, IPrintReceiver printReceiver)
        {
            // Both levels must be non-null, because CreatePrintRequestData and ToContent read
            // their members without further checks.
            if (request.PrintOutput == null || request.PrintOutput.OutputContent == null)
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Invalid PrintRequest received. Discarding message.", messageHeader.POIID, messageHeader.SaleID);
                return;
            }

            PrintRequestData requestData = CreatePrintRequestData(messageHeader, request.PrintOutput);
            LogPrintRequestData(requestData);
            NotifyPrintRequestOnNewThread(listener, requestData, printReceiver);
        }

        private static PrintRequestData CreatePrintRequestData(MessageHeader header, PrintOutput printOutput) {

            PrintRequestData.Builder builder = new PrintRequestData.Builder();
            builder.EcrId(header.SaleID);
            builder.TerminalId(header.POIID);
            builder.DocumentType(ToDocumentType(printOutput.DocumentQualifier, header));
            // A missing flag (a null nullable bool) becomes false here and on the next line.
            builder.IntegratedPrint(printOutput.IntegratedPrintFlag.GetValueOrDefault());
			builder.SignatureRequired(printOutput.RequiredSignatureFlag.GetValueOrDefault());
			builder.Content(ToContent(printOutput.OutputContent, header));

			return builder.Build();
        }

        private static DocumentType ToDocumentType(DocumentQualifier documentQualifier, MessageHeader header)
        {
            switch (documentQualifier)
            {
                case DocumentQualifier.CashierReceipt:
                    return DocumentType.CashierReceipt;

                case DocumentQualifier.CustomerReceipt:
                    return DocumentType.CustomerReceipt;

                case DocumentQualifier.Document:
                    return DocumentType.Document;
            }

            // Every qualifier other than the three above reaches this point; the message text is
            // logged and then reused for the exception.
            var logMessage = string.Format("TerminalId: {0}, EcrId: {1}, Unsupported DocumentQualifier for PrintRequest: '{2}'", header.POIID, header.SaleID, documentQualifier);
            logger.Error(logMessage);
            throw new ArgumentException(logMessage);
        }

        private static PrintContent ToContent(OutputContent outputContent, MessageHeader header)
        {
            PrintContent.Builder builder = new PrintContent.Builder();
            // ToFormatType can return null, so the content may be built with no format set.
            builder.Format(ToFormatType(outputContent.OutputFormat, header));
            builder.Text(TypeConversionUtil.ToContentText(outputContent.OutputText));
            builder.Predefined(TypeConversionUtil.ToContentPredefined(outputContent.PredefinedContent));
            return builder.Build();
        }

        private static PrintFormatType? ToFormatType(OutputFormat outputFormat, MessageHeader header)
        {
            switch (outputFormat)
            {
                case OutputFormat.Text:
                    return PrintFormatType.Text;

                // A message reference is reported to the ECR as predefined content rather than
                // text.
                case OutputFormat.MessageRef:
                    return PrintFormatType.Predefined;

                // XHTML and barcode output are recognised but not supported: the error is logged
                // and null is returned, so the request is still delivered without a format instead
                // of being rejected.
                case OutputFormat.XHTML:
                case OutputFormat.BarCode:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unsupported OutputFormat for PrintRequest: '{2}'", header.POIID, header.SaleID, outputFormat);
                    return null;

                // This branch covers any other value, such as a number cast to the enum.
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Illegal OutputFormat for PrintRequest: '{2}'", header.POIID, header.SaleID, outputFormat);
                    return null;
            }
        }

        private static void LogPrintRequestData(PrintRequestData data)
        {
            // The data object itself is formatted as the third argument.
            logger.Info("TerminalId: {0}, EcrId: {1}, PrintRequest: {2}", data.TerminalId, data.EcrId, data);
        }

        /// <summary>
        /// Exceptions thrown by the listener occur on this new thread and are not seen by Handle.
        /// </summary>
        private static void NotifyPrintRequestOnNewThread(IPrintRequestListener listener, PrintRequestData requestData, IPrintReceiver printReceiver)
        {
            // launch on new thread so current thread is free to receive new responses
            new Thread(() => listener.OnPrintRequest(requestData, printReceiver)).Start();
        }
    }
}
