/*
 * Identifies the transaction to refund and the amount; RequestedAmount is zero when unset.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Account
{
    using Request.Payment;

    internal class RefundDetails
    {
        public OriginalPOITransaction OriginalPOITransaction;
        public decimal RequestedAmount;
    }
}
