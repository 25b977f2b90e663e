/*
 * Twelve ECR capability values. Several names also appear in TerminalCapabilitiesType, but the two
 * are separate enums with different numeric values.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum EcrCapabilitiesType
    {
        CashierStatus,
        CashierError,
        CashierDisplay,
        TerminalReplication,
        CashierInput,
        CustomerDisplay,
        CustomerError,
        CustomerInput,
        PrinterReceipt,
        PrinterDocument,
        SignatureCapture,
        SignatureVerification
    }
}
