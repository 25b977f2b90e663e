/*
 * Identifies the transaction to reverse and the amount; ReversedAmount is zero when unset.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Account
{
    using Request.Payment;

    internal class ReversalDetails
    {
        public OriginalPOITransaction OriginalPOITransaction;
        public decimal ReversedAmount;
    }
}
