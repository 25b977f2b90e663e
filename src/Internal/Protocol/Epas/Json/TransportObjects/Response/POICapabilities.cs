/*
 * Lists the capabilities a response in this namespace can name, numbered from zero in order,
 * without a Flags attribute.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    #region Usings

    using System.Diagnostics.CodeAnalysis;

    #endregion

    // Ignore Spelling: Epas

    /// <summary>
    /// The POICapabilities enum.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Reviewed. Suppression is OK here.")]
    internal enum POICapabilities
    {
        /// <summary>
        /// Values run 0 to 15 and are not distinct bits, so OR-ing them does not form a set:
        /// CashierError | CashierInput is 1 | 2 = 3, which is CustomerDisplay.
        /// </summary>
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
        ChipDecisionOverwrite,
    }
}
