/*
 * Devices, each paired with a JsonString string; POICapabilities and SaleCapabilities reuse some
 * of these strings, but they are distinct types with different numbering.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum Device
    {
        [JsonString("cashierDisplay")]
        CashierDisplay,

        [JsonString("customerDisplay")]
        CustomerDisplay,

        [JsonString("cashierInput")]
        CashierInput,

        [JsonString("customerInput")]
        CustomerInput,

        [JsonString("barcodeScanner")]
        BarcodeScanner
    }
}
