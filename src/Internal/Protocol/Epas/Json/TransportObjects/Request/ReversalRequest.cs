/*
 * Reverses an earlier transaction named by OriginalPOITransaction with an optional amount;
 * ReversalReason defaults to UnableToCompleteSale when unset.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    using Common;
    using TransportObjects.Request.Payment;
    internal class ReversalRequest
    {
        public SaleData SaleData;
        public OriginalPOITransaction OriginalPOITransaction;
        public decimal? ReversedAmount;
        public ReversalReason ReversalReason;
    }
}
