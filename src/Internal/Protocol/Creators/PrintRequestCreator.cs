/*
 * Turns a list of API print elements into a print request in one of three envelopes (Epas, Nexo or
 * Gpa), all built from the same shared helpers. Each public entry point builds a Print-category
 * device-request header carrying a fresh id, then a PrintRequest with a single OutputContent. That
 * content is either text lines or one barcode, and the first element of the list decides which.
 * Text output keeps converting elements until it meets a non-text one, while barcode output reads
 * only the first element. Style and barcode enums map to nullable transport values, and both
 * defaults and unrecognised values become null.
 */
using System.Collections.Generic;
using Ixdara.Vim.Api.Common.Print;
using Ixdara.Vim.Api.Common.TextFormatting;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    internal static class PrintRequestCreator
    {
        /// <summary>
        /// Creates a Vim print request message that works with Epas-protocol.
        /// </summary>
        public static EpasSaleToPOIRequest CreatePrintRequestMessageEpas(TerminalInformation terminalInformation, string ecrId, List<PrintElement> printElements)
        {
            // Object initializers assign in order, so the header and its new id are created before
            // the body. The id is therefore already drawn if CreatePrintRequest then throws for an
            // unsupported element type.
            var request = new EpasSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, ecrId),
                PrintRequest = CreatePrintRequest(printElements)
            };

            return request;
        }

        /// <summary>
        /// Creates a Vim print request message that works with Nexo-protocol.
        /// </summary>
        public static NexoSaleToPOIRequest CreatePrintRequestMessageNexo(TerminalInformation terminalInformation, string ecrId, List<PrintElement> printElements)
        {
            // Uses the same header and body helpers as the Epas variant, so only the envelope type
            // differs.
            var request = new NexoSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, ecrId),
                PrintRequest = CreatePrintRequest(printElements)
            };

            return request;
        }

        /// <summary>
        /// Creates a Vim print request message that works with Gpa-protocol.
        /// </summary>
        public static GpaSaleToPOIRequest CreatePrintRequestMessageGpa(TerminalInformation terminalInformation, string ecrId, List<PrintElement> printElements)
        {
            // Uses the same header and body helpers as the Epas variant, so only the envelope type
            // differs.
            var request = new GpaSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, ecrId),
                PrintRequest = CreatePrintRequest(printElements)
            };

            return request;
        }

        /// <summary>
        /// Each call draws a new device-type id and passes it as the service id of a device-request
        /// header in the Print category, addressed with the terminal id and the given ECR id.
        /// </summary>
        private static MessageHeader CreateMessageHeader(TerminalInformation terminalInformation, string ecrId)
        {

            string serviceId = IdGenerator.NextId(IdType.Device);

      return MessageHeaderCreator.CreateDeviceRequest(
        terminalInformation.TerminalId, ecrId,
        serviceId, MessageCategory.Print);
        }

        /// <summary>
        /// Always requests DocumentQualifier.Document with ResponseMode.PrintEnd.
        /// PrintResponseCreator later copies this qualifier from the request into its response.
        /// </summary>
        private static PrintRequest CreatePrintRequest(List<PrintElement> printElements)
        {
            return new PrintRequest
            {
                PrintOutput = new PrintOutput
                {
                    DocumentQualifier = DocumentQualifier.Document,
                    ResponseMode = ResponseMode.PrintEnd,
                    OutputContent = CreateOutputContent(printElements)
                }
            };
        }

        /// <summary>
        /// The list must hold at least one element, because indexing an empty List with [0] throws
        /// ArgumentOutOfRangeException. Example: [Text, Text, QR] gives Text format and two
        /// OutputText lines, since the QR element stops the loop. [QR, Text] gives BarCode format,
        /// and only the QR element is used.
        /// </summary>
        private static OutputContent CreateOutputContent(List<PrintElement> printElements)
        {
            var outputContent = new OutputContent
            {
                OutputFormat = GetOutputFormatFromPrintElement(printElements[0])
            };

            // Exactly one of OutputText or OutputBarcode gets filled.
            // GetOutputFormatFromPrintElement returns only Text or BarCode and throws for anything
            // else, so no other branch is needed.
            if (outputContent.OutputFormat == OutputFormat.Text)
            {
                outputContent.OutputText = CreateOutputText(printElements);
            }
            else if (outputContent.OutputFormat == OutputFormat.BarCode)
            {
                // For barcode output, elements after the first are never read.
                outputContent.OutputBarcode = CreateOutputBarcode(printElements[0]);
            }

            return outputContent;
        }

        /// <summary>
        /// Converts elements in list order and stops at the first element that is not a
        /// TextPrintElement. It logs that element's type name and returns only the lines gathered
        /// before it.
        /// </summary>
        private static OutputText[] CreateOutputText(List<PrintElement> printElements)
        {
            var printLines = new List<OutputText>();

            foreach (var element in printElements)
            {
                var textPrintElement = element as TextPrintElement;
                if (textPrintElement != null)
                {
                    printLines.Add(ToOutputText(textPrintElement));
                }
                else
                {
                    logger.Error("Trying to add print element of type '{0}' to OutputText", element.GetType().Name);
                    break;
                }
            }

            return printLines.ToArray();
        }

        /// <summary>
        /// Each formatting helper returns null for the default choice, so only non-default styling
        /// is set on the transport object.
        /// </summary>
        private static OutputText ToOutputText(TextPrintElement element)
        {
            var outputText = new OutputText
            {
                Text = element.Text,
                CharacterStyle = ToCharacterStyle(element.TextStyle),
                CharacterHeight = ToCharacterHeight(element.TextHeight),
                CharacterWidth = ToCharacterWidth(element.TextWidth),
                Alignment = ToAlignment(element.TextAlignment)
            };

            // EndOfLineFlag is written only when the element asks to stay on the same line. When
            // the flag is true, the transport object's own default is kept.
            if (!element.EndOfLineFlag)
            {
                outputText.EndOfLineFlag = false;
            }

            return outputText;
        }

        /// <summary>
        /// Normal and unknown styles both give null, and unknown ones are logged as warnings. Only
        /// Bold is set explicitly.
        /// </summary>
        private static CharacterStyle? ToCharacterStyle(TextStyle textStyle)
        {
            switch (textStyle)
            {
                case TextStyle.Normal:
                    return null;

                case TextStyle.Bold:
                    return CharacterStyle.Bold;

                default:
                    logger.Warn("Discarding unknown TextStyle: {0}", textStyle);
                    return null;
            }
        }

        /// <summary>
        /// Follows the same pattern as ToCharacterStyle: SingleHeight and unknown values give null,
        /// and only DoubleHeight is sent.
        /// </summary>
        private static CharacterHeight? ToCharacterHeight(TextHeight textHeight)
        {
            switch (textHeight)
            {
                case TextHeight.SingleHeight:
                    return null;

                case TextHeight.DoubleHeight:
                    return CharacterHeight.DoubleHeight;

                default:
                    logger.Warn("Discarding unknown TextHeight: {0}", textHeight);
                    return null;
            }
        }

        /// <summary>
        /// Follows the same pattern: SingleWidth and unknown values give null, and only DoubleWidth
        /// is sent.
        /// </summary>
        private static CharacterWidth? ToCharacterWidth(TextWidth textWidth)
        {
            switch (textWidth)
            {
                case TextWidth.SingleWidth:
                    return null;

                case TextWidth.DoubleWidth:
                    return CharacterWidth.DoubleWidth;

                default:
                    logger.Warn("Discarding unknown TextWidth: {0}", textWidth);
                    return null;
            }
        }

        /// <summary>
        /// Left is the null default, and Right maps directly. Centered maps to the transport value
        /// spelled Centred. Unknown alignments are logged and become null.
        /// </summary>
        private static Alignment? ToAlignment(TextAlignment textAlignment)
        {
            switch (textAlignment)
            {
                case TextAlignment.Left:
                    return null;

                case TextAlignment.Right:
                    return Alignment.Right;

                case TextAlignment.Centered:
                    return Alignment.Centred;

                default:
                    logger.Warn("Discarding unknown TextAlignment: {0}", textAlignment);
                    return null;
            }
        }

        /// <summary>
        /// Tries the three supported barcode element types in turn and picks the matching
        /// ToOutputBarcode overload. If none matches, it logs an error and returns null, leaving
        /// OutputBarcode unset.
        /// </summary>
        private static OutputBarcode CreateOutputBarcode(PrintElement printElement)
        {
            OutputBarcode outputBarcode = null;

            var linearBarcodePrintElement = printElement as LinearBarcodePrintElement;
            if (linearBarcodePrintElement != null)
            {
                outputBarcode = ToOutputBarcode(linearBarcodePrintElement);
            }
            else
            {
                var qrCodePrintElement = printElement as QrCodePrintElement;
                if (qrCodePrintElement != null)
                {
                    outputBarcode = ToOutputBarcode(qrCodePrintElement);
                }
                else
                {
                    var aztecCodePrintElement = printElement as AztecCodePrintElement;
                    if (aztecCodePrintElement != null)
                    {
                        outputBarcode = ToOutputBarcode(aztecCodePrintElement);
                    }
                    else
                    {
                        logger.Error("Unhandled barcode print element: {0}", printElement.GetType().Name);
                    }
                }
            }

            return outputBarcode;
        }

        /// <summary>
        /// The symbology comes from ToBarcodeType, while Height and Width pass straight through to
        /// _vf_BarcodeHeight and _vf_BarcodeWidth.
        /// </summary>
        private static OutputBarcode ToOutputBarcode(LinearBarcodePrintElement elem)
        {
            var outputBarcode = new OutputBarcode
            {
                BarcodeType = ToBarcodeType(elem.Type),
                BarcodeValue = elem.Value,
        _vf_BarcodeHeight = elem.Height,
        _vf_BarcodeWidth = elem.Width
            };

            return outputBarcode;
        }

        /// <summary>
        /// Maps each listed API symbology to the Epas transport value of the same name. Any other
        /// value is logged as an error and gives null, so BarcodeType is left empty rather than the
        /// request failing.
        /// </summary>
        private static Epas.Json.TransportObjects.BarcodeType? ToBarcodeType(Api.Common.BarcodeType barcodeType)
        {
            switch (barcodeType)
            {
                case Api.Common.BarcodeType.EAN8:
                    return Epas.Json.TransportObjects.BarcodeType.EAN8;

                case Api.Common.BarcodeType.EAN13:
                    return Epas.Json.TransportObjects.BarcodeType.EAN13;

                case Api.Common.BarcodeType.UPCA:
                    return Epas.Json.TransportObjects.BarcodeType.UPCA;

                case Api.Common.BarcodeType.UPCE:
                    return Epas.Json.TransportObjects.BarcodeType.UPCE;

                case Api.Common.BarcodeType.Code25:
                    return Epas.Json.TransportObjects.BarcodeType.Code25;

                case Api.Common.BarcodeType.Code128:
                    return Epas.Json.TransportObjects.BarcodeType.Code128;

                case Api.Common.BarcodeType.PDF417:
                    return Epas.Json.TransportObjects.BarcodeType.PDF417;

                default:
                    logger.Error("Unhandled barcode type: {0}", barcodeType);
                    return null;
            }
        }

        /// <summary>
        /// QR codes always use Alphanumeric encoding mode, whatever characters Value holds. The
        /// error-correction level comes from ToQRCodeErrorCorrection.
        /// </summary>
        private static OutputBarcode ToOutputBarcode(QrCodePrintElement elem)
        {
            var outputBarcode = new OutputBarcode
            {
                BarcodeType = Epas.Json.TransportObjects.BarcodeType.QRCode,
                BarcodeValue = elem.Value,
                QRCodeEncodingMode = QRCodeEncodingMode.Alphanumeric,
                QRCodeErrorCorrection = ToQRCodeErrorCorrection(elem.ErrorCorrection),
        _vf_BarcodeHeight = elem.Height,
        _vf_BarcodeWidth = elem.Width
            };

            return outputBarcode;
        }

        /// <summary>
        /// Low, Medium, Quartile and High map to L, M, Q and H respectively. An unknown level is
        /// logged and becomes null.
        /// </summary>
        private static QRCodeErrorCorrection? ToQRCodeErrorCorrection(QrCodeErrorCorrectionType errorCorrection)
        {
            switch (errorCorrection)
            {
                case QrCodeErrorCorrectionType.Low:
                    return QRCodeErrorCorrection.L;

                case QrCodeErrorCorrectionType.Medium:
                    return QRCodeErrorCorrection.M;

                case QrCodeErrorCorrectionType.Quartile:
                    return QRCodeErrorCorrection.Q;

                case QrCodeErrorCorrectionType.High:
                    return QRCodeErrorCorrection.H;

                default:
                    logger.Error("Unknown QR code error correction type: {0}", errorCorrection);
                    return null;
            }
        }

        /// <summary>
        /// Aztec codes set only type, value and size, with no encoding-mode or error-correction
        /// fields.
        /// </summary>
        private static OutputBarcode ToOutputBarcode(AztecCodePrintElement elem)
        {
            var outputBarcode = new OutputBarcode
            {
                BarcodeType = Epas.Json.TransportObjects.BarcodeType.Aztec,
                BarcodeValue = elem.Value,
        _vf_BarcodeHeight = elem.Height,
        _vf_BarcodeWidth = elem.Width
            };

            return outputBarcode;
        }

        /// <summary>
        /// Text is checked first, then the three barcode types yield BarCode. Any other type is
        /// logged and rejected with ArgumentException, which aborts building the whole request
        /// before any content is set.
        /// </summary>
        private static OutputFormat GetOutputFormatFromPrintElement(PrintElement printElement)
        {
            if (printElement is TextPrintElement)
            {
                return OutputFormat.Text;
            }

            if (printElement is LinearBarcodePrintElement ||
                printElement is QrCodePrintElement ||
                printElement is AztecCodePrintElement)
            {
                return OutputFormat.BarCode;
            }

            string errorMessage = "Unknown print element: " + printElement.GetType().Name;
            logger.Error(errorMessage);
            throw new System.ArgumentException(errorMessage);
        }

        /// <summary>
        /// A single logger, named after the class, is shared by all the static methods above.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(PrintRequestCreator).ToString());
    }
}
