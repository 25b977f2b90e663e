/*
 * Capabilities, each paired with the string in its JsonString attribute and numbered
 * CashierDisplay 0 to ChipDecisionOverwrite 15. SaleCapabilities lists many of the same strings in
 * another order; for example "printerReceipt" is 6 here and 9 there, so values of the two types
 * cannot be exchanged by number. The last four members have no counterpart in SaleCapabilities.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum POICapabilities
    {
        [JsonString("cashierDisplay")]
        CashierDisplay,

        [JsonString("cashierError")]
        CashierError,

        [JsonString("cashierInput")]
        CashierInput,

        [JsonString("customerDisplay")]
        CustomerDisplay,

        [JsonString("customerError")]
        CustomerError,

        [JsonString("customerInput")]
        CustomerInput,

        [JsonString("printerReceipt")]
        PrinterReceipt,

        [JsonString("printerDocument")]
        PrinterDocument,

        [JsonString("printerVoucher")]
        PrinterVoucher,

        [JsonString("magStripe")]
        MagStripe,

        [JsonString("icc")]
        ICC,

        [JsonString("emvContactless")]
        EMVContactless,

        [JsonString("cashHandling")]
        CashHandling,

        [JsonString("barcodeScan")]
        BarcodeScan,

        [JsonString("forceOffline")]
        ForceOffline,

        [JsonString("chipDecisionOverwrite")]
        ChipDecisionOverwrite
    }
}
