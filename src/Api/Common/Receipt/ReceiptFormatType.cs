/*
 * Receipt formats; Text is the only member and the default.
 */
namespace Ixdara.Vim.Api.Common.Receipt
{
    public enum ReceiptFormatType
    {
        Text
    }
}
