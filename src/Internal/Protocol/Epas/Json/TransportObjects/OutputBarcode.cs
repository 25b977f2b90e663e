/*
 * Barcode output: type and value, optional QR encoding mode and error correction, and optional
 * height and width; nullable fields are omitted when unset.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    internal class OutputBarcode {
        public BarcodeType? BarcodeType;
        public string BarcodeValue;
        public QRCodeEncodingMode? QRCodeEncodingMode;
        public QRCodeErrorCorrection? QRCodeErrorCorrection;
        public int? _vf_BarcodeHeight;
        public int? _vf_BarcodeWidth;
    }
}
