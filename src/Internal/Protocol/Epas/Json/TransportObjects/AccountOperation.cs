/*
 * Account operations, each member paired with the string in its JsonString attribute; implicit
 * values run in declaration order, CompletePayment 0 through PrintReceipt 5.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum AccountOperation
    {
        [JsonString("completePayment")]
        CompletePayment,
        
        [JsonString("partialPayment")]
        PartialPayment,
        
        [JsonString("reversal")]
        Reversal,
        
        [JsonString("refund")]
        Refund,
        
        [JsonString("printAccount")]
        PrintAccount,
        
        [JsonString("printReceipt")]
        PrintReceipt
    }
}
