/*
 * Turns a list of print elements into a print request message for the terminal and logs any
 * element it cannot convert. CreatePrintRequestMessage builds a header carrying the terminal
 * serial number, the ECR id and a fresh device id. It then builds a PrintOutput whose format is
 * decided by the first element alone. For text, the elements are copied in order, and copying
 * stops at the first element that is not text. For a barcode, only the first element is converted
 * and the rest are ignored. Optional styling fields stay null whenever the source value is the
 * plain default.
 */
using NLog;
using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common.Print;
using Ixdara.Vim.Api.Common.TextFormatting;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Barcode;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using POIRequest = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.SaleToPOIRequest;
using BarcodeType = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Barcode.BarcodeType;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators
{
    class PrintRequestCreator
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(PrintRequestCreator).ToString());

        /// <summary>
        /// Supplies only the serial number written into each message header.
        /// </summary>
        private readonly TerminalInformation terminalInformation;

        public PrintRequestCreator(TerminalInformation terminalInformation)
        {
            this.terminalInformation = terminalInformation;
        }

        /// <summary>
        /// Builds the header before the body, so a device id is used up even when the body throws
        /// ArgumentException for an unsupported first element.
        /// </summary>
        public POIRequest CreatePrintRequestMessage(string ecrId, List<PrintElement> printElements)
        {
            POIRequest printRequestMessage = new POIRequest
            {
                MessageHeader = CreateMessageHeader(ecrId),

                PrintRequest = CreatePrintRequest(printElements)
            };

            return printRequestMessage;
        }

        /// <summary>
        /// The document qualifier is always Document and the response mode is always PrintEnd,
        /// whatever the elements contain.
        /// </summary>
        private PrintRequest CreatePrintRequest(List<PrintElement> printElements)
        {
            PrintRequest printRequest = new PrintRequest
            {
                PrintOutput = new PrintOutput()
                {
                    DocumentQualifier = DocumentQualifier.Document,
                    ResponseMode = ResponseMode.PrintEnd,
                    OutputContent = CreateOutputContent(printElements)
                }
            };

            return printRequest;
        }

        /// <summary>
        /// Reads printElements[0], so an empty list throws ArgumentOutOfRangeException from the
        /// List indexer. A null list throws before any output is built.
        /// </summary>
        private Json.TransportObjects.Common.OutputContent CreateOutputContent(List<PrintElement> printElements)
        {
            var outputContent = new Json.TransportObjects.Common.OutputContent
            {
                OutputFormat = GetOutputFormatFromPrintElement(printElements[0])
            };

            // Only one of OutputText or OutputBarcode is filled. The other stays null, because
            // GetOutputFormatFromPrintElement returns only these two formats or throws.
            if (outputContent.OutputFormat == Json.TransportObjects.Common.OutputFormat.Text)
            {
                outputContent.OutputText = CreateOutputText(printElements);
            }
            else if (outputContent.OutputFormat == Json.TransportObjects.Common.OutputFormat.BarCode)
            {
                // Only the first element becomes a barcode. For a list of [QR, Aztec], the Aztec
                // element is dropped without a log entry.
                outputContent.OutputBarcode = CreateOutputBarcode(printElements[0]);
            }

            return outputContent;
        }

        private Json.TransportObjects.Common.OutputText[] CreateOutputText(List<PrintElement> printElements)
        {
            List<Json.TransportObjects.Common.OutputText> txtList = new List<Json.TransportObjects.Common.OutputText>();
            // Preserves element order, so the printed lines match the order of the list.
            foreach (PrintElement element in printElements)
            {
                // Uses exact type equality, so a subclass of TextPrintElement counts as a foreign
                // type here.
                if (element.GetType() == typeof(TextPrintElement))
                {
                    txtList.Add(ToOutputText((TextPrintElement)element));
                }
                else
                {
                    logger.Error("Trying to add print element of type '{0}' to OutputText", element.GetType().Name);
                    // Stops at the first non-text element, keeping what came before it. For [text,
                    // text, QR, text], only the first two are returned.
                    break;
                }
            }
            return txtList.ToArray();
        }

        /// <summary>
        /// Converts one text element, mapping each style enum through its own helper so that
        /// default values become null.
        /// </summary>
        private Json.TransportObjects.Common.OutputText ToOutputText(TextPrintElement element)
        {
            var outputText = new Json.TransportObjects.Common.OutputText
            {
                Text = element.Text,
                CharacterStyle = ToCharacterStyle(element.TextStyle),
                CharacterHeight = ToCharacterHeight(element.TextHeight),
                CharacterWidth = ToCharacterWidth(element.TextWidth),
                Alignment = ToAlignment(element.TextAlignment)
            };

            // Sets EndOfLineFlag only when it is false. When it is true, the field keeps whatever
            // value the OutputText object was created with.
            if (!element.EndOfLineFlag) 
            {
                outputText.EndOfLineFlag = false;
            }

            return outputText;
        }

        /// <summary>
        /// Normal style and unknown styles both give null, so only Bold ever produces a value. The
        /// other mappers below follow the same pattern.
        /// </summary>
        private CharacterStyle? ToCharacterStyle(TextStyle textStyle)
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
        /// Only DoubleHeight produces a value. SingleHeight and unknown heights give null.
        /// </summary>
        private CharacterHeight? ToCharacterHeight(TextHeight textHeight)
        {
            switch (textHeight)
            {
                case TextHeight.SingleHeight:
                    return null;
                case TextHeight.DoubleHeight:
                    return CharacterHeight.DoubleHeight;
                default:
                    logger.Warn("Discarding unknown TextHeight: {0}", textHeight );
                    return null;
            }
        }

        /// <summary>
        /// Only DoubleWidth produces a value. SingleWidth and unknown widths give null.
        /// </summary>
        private CharacterWidth? ToCharacterWidth(TextWidth textWidth)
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
        /// Left alignment gives null. Right and Centered map to Alignment.Right and
        /// Alignment.Centred.
        /// </summary>
        private Alignment? ToAlignment(TextAlignment textAlignment)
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
        /// Dispatches on the exact runtime type to the matching ToOutputBarcode overload. An
        /// unhandled type is logged and returns null, so OutputContent is left with BarCode format
        /// but no barcode.
        /// </summary>
        private OutputBarcode CreateOutputBarcode(PrintElement printElement)
        {
            OutputBarcode outputBarcode = null;

            if (printElement.GetType() == typeof(LinearBarcodePrintElement))
            {                
                outputBarcode = ToOutputBarcode((LinearBarcodePrintElement)printElement);
            }
            else if (printElement.GetType() == typeof(QrCodePrintElement))
            {
                outputBarcode = ToOutputBarcode((QrCodePrintElement)printElement);
            }
            else if (printElement.GetType() == typeof(AztecCodePrintElement))
            {
                outputBarcode = ToOutputBarcode((AztecCodePrintElement)printElement);
            }
            else
            {
                logger.Error("Unhandled barcode print element: {0}", printElement.GetType().Name);
            }

            return outputBarcode;
        }

        /// <summary>
        /// Copies the linear barcode's value and size. The type goes through ToBarcodeType, which
        /// can return null.
        /// </summary>
        private OutputBarcode ToOutputBarcode(LinearBarcodePrintElement elem)
        {
            var barcode = new OutputBarcode
            {
                BarcodeType = ToBarcodeType(elem.Type),
                BarcodeValue = elem.Value,
                _vf_BarcodeHeight = elem.Height,
                _vf_BarcodeWidth = elem.Width,
            };

            return barcode;
        }

        /// <summary>
        /// Maps the seven linear symbologies one to one. Any other API value is logged as an error
        /// and returns null rather than throwing.
        /// </summary>
        private BarcodeType? ToBarcodeType(Api.Common.BarcodeType barcodeType)
        {
            switch (barcodeType)
            {
                case Api.Common.BarcodeType.EAN8: return BarcodeType.EAN8;
                case Api.Common.BarcodeType.EAN13: return BarcodeType.EAN13;
                case Api.Common.BarcodeType.UPCA: return BarcodeType.UPCA;
                case Api.Common.BarcodeType.UPCE: return BarcodeType.UPCE;
                case Api.Common.BarcodeType.Code25: return BarcodeType.Code25;
                case Api.Common.BarcodeType.Code128: return BarcodeType.Code128;
                case Api.Common.BarcodeType.PDF417: return BarcodeType.PDF417;
                default:
                    logger.Error("Unhandled barcode type: {0}", barcodeType);
                    return null;
            }
        }

        /// <summary>
        /// The QR encoding mode is always Alphanumeric, whatever characters elem.Value contains.
        /// </summary>
        private OutputBarcode ToOutputBarcode(QrCodePrintElement elem)
        {
            var barcode = new OutputBarcode
            {
                BarcodeType = BarcodeType.QRCode,
                BarcodeValue = elem.Value,
                QRCodeEncodingMode = QRCodeEncodingMode.Alphanumeric,
                QRCodeErrorCorrection = ToQRCodeErrorCorrection(elem.ErrorCorrection),
                _vf_BarcodeHeight = elem.Height,
                _vf_BarcodeWidth = elem.Width,
            };

            return barcode;
        }

        /// <summary>
        /// Maps the four QR error-correction levels Low, Medium, Quartile and High to L, M, Q and
        /// H. An unknown level is logged and yields null.
        /// </summary>
        private QRCodeErrorCorrection? ToQRCodeErrorCorrection(QrCodeErrorCorrectionType errorCorrection)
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
        /// The Aztec barcode carries only type, value and size, with no symbology-specific
        /// settings.
        /// </summary>
        private OutputBarcode ToOutputBarcode(AztecCodePrintElement elem)
        {
            var barcode = new OutputBarcode
            {
                BarcodeType = BarcodeType.Aztec,
                BarcodeValue = elem.Value,
                _vf_BarcodeHeight = elem.Height,
                _vf_BarcodeWidth = elem.Width,
            };

            return barcode;
        }

        /// <summary>
        /// Decides the whole output format from one element. An unknown type is logged and raises
        /// ArgumentException, which reaches the caller of CreatePrintRequestMessage.
        /// </summary>
        private OutputFormat GetOutputFormatFromPrintElement(PrintElement printElement)
        {
            if (printElement.GetType() == typeof(TextPrintElement))
            {
                return OutputFormat.Text;
            }
            else if (
                printElement.GetType() == typeof(LinearBarcodePrintElement) ||
                printElement.GetType() == typeof(QrCodePrintElement) ||
                printElement.GetType() == typeof(AztecCodePrintElement)
            )
            {
                return OutputFormat.BarCode;
            }
            else
            {
                String msg = "Unknown print element: " + printElement.GetType().Name;
                logger.Error(msg);
                throw new ArgumentException(msg);
            }
        }

        /// <summary>
        /// Each call draws a new Device-type id and tags the header with the Print category.
        /// </summary>
        private MessageHeader CreateMessageHeader(string ecrId)
        {
            var messageHeader = MessageHeaderCreator.CreateDeviceRequest(
                terminalInformation.SerialNumber,
                ecrId,
                IdGenerator.NextId(IdType.Device),
                MessageCategory.Print
            );

            return messageHeader;
        }
    }
}
