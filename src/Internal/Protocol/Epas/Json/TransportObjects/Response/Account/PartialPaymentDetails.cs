/*
 * Gives the amount requested for a partial payment, zero when unset, and the sale items it covers.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Account
{
    using Request.Payment;

    internal class PartialPaymentDetails
    {
        public decimal RequestedAmount;
        public SaleItem[] SaleItem;
    }
}
