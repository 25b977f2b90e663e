/*
 * Barcode symbologies, with Unknown declared first and so the default value.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum BarcodeType
    {
        Unknown,
        EAN8,
        EAN13,
        UPCA,
        UPCE,
        Code25,
        Code128,
        PDF417
    }
}
