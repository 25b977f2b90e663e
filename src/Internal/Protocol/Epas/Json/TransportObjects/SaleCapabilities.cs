/*
 * Capabilities, each paired with the string in its JsonString attribute and numbered CashierStatus
 * 0 to SignatureVerification 16. Most strings also occur in POICapabilities, but in a different
 * order, so the same string has different numbers: "icc" is 13 here and 10 there. CashierStatus,
 * POIReplication, CustomerAssistance, SignatureCapture and SignatureVerification exist only here,
 * and "poiReplication" and "customerAssistance" also appear in InfoQualify.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum SaleCapabilities
    {
        [JsonString("cashierStatus")]
        CashierStatus,

        [JsonString("cashierError")]
        CashierError,

        [JsonString("cashierDisplay")]
        CashierDisplay,

        [JsonString("poiReplication")]
        POIReplication,

        [JsonString("cashierInput")]
        CashierInput,

        [JsonString("customerAssistance")]
        CustomerAssistance,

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

        [JsonString("signatureCapture")]
        SignatureCapture,

        [JsonString("signatureVerification")]
        SignatureVerification
    }
}
