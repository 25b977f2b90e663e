/*
 * The four QR code error correction levels, ordered Low to High.
 */
namespace Ixdara.Vim.Api.Common.Print
{
    public enum QrCodeErrorCorrectionType
    {
        Low,
        Medium,
        Quartile,
        High
    }
}
