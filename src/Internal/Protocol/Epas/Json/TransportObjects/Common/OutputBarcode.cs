/*
 * Holds a barcode to output: an optional symbology from the enum and the value string, with no
 * behavior.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    internal enum BarcodeType
    {
        EAN8,
        EAN13,
        UPCA,
        Code25,
        Code128,
        PDF417
    }

    internal class OutputBarcode
    {
        public BarcodeType? BarcodeType;
        public string BarcodeValue;
    }
}
