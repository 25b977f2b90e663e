/*
 * Sixteen terminal capability values covering display, error and input per role, printers, card
 * readers, cash handling, barcode scanning, ForceOffline and ChipDecisionOverwrite.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum TerminalCapabilitiesType
    {
        CashierDisplay,
        CashierError,
        CashierInput,
        CustomerDisplay,
        CustomerError,
        CustomerInput,
        PrinterReceipt,
        PrinterDocument,
        PrinterVoucher,
        MagStripe,
        ICC,
        EMVContactless,
        CashHandling,
        BarcodeScan,
        ForceOffline,
        ChipDecisionOverwrite
    }
}
