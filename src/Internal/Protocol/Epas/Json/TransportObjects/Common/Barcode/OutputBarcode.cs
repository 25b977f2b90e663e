/*
 * Describes a barcode to output: its type and value, QR encoding and error-correction settings,
 * and optional height and width.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Barcode
{
    internal class OutputBarcode
    {
        public BarcodeType? BarcodeType;
        public string BarcodeValue;
        public QRCodeEncodingMode? QRCodeEncodingMode;
        public QRCodeErrorCorrection? QRCodeErrorCorrection;

        public int? _vf_BarcodeHeight;
        public int? _vf_BarcodeWidth;
    }
}
