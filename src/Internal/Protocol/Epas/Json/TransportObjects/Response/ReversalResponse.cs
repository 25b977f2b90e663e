/*
 * Reversal response body with the result, sale and POI data, the reversed amount, acquirer ids and
 * receipts.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Payment;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class ReversalResponse
    {
        public Response Response;
        public SaleData SaleData;
        public POIData POIData;
        /// <summary>
        /// Null when absent. When set, it is written as a raw invariant-culture number.
        /// </summary>
        public decimal? ReversedAmount;

        //Additional information returned in the response
        public _vf_ReversalAcquirerData _vf_ReversalAcquirerData;
        public PaymentReceipt[] PaymentReceipt;
    }

    /// <summary>
    /// Holds the acquirer's id for the reversal together with the id of the original transaction
    /// being reversed.
    /// </summary>
    internal class _vf_ReversalAcquirerData
    {
        public TransactionIdentificationType AcquirerTransactionID;
        public TransactionIdentificationType OriginalAcquirerTransactionID;
    }
}
