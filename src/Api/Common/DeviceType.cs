/*
 * Five device kinds: cashier and customer display and input, plus a barcode scanner.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum DeviceType
    {
        CashierDisplay,
        CustomerDisplay,
        CashierInput,
        CustomerInput,
        BarcodeScanner
    }
}
