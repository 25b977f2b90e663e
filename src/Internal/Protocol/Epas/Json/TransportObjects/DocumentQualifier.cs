/*
 * Document kinds paired with JsonString strings; values follow declaration order, SaleReceipt 0
 * through Journal 5, so SaleReceipt is what an unset field holds.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum DocumentQualifier {
        [JsonString("saleReceipt")]
        SaleReceipt,

        [JsonString("cashierReceipt")]
        CashierReceipt,

        [JsonString("customerReceipt")]
        CustomerReceipt,

        [JsonString("document")]
        Document,

        [JsonString("voucher")]
        Voucher,

        [JsonString("journal")]
        Journal
    }
}
