/*
 * Combines sale data, the payment transaction, payment data and any loyalty entries into one
 * payment request.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Payment
{
    using Common;
    using Common.LoyaltyData;
    internal class PaymentRequest
    {
        public SaleData SaleData;
        public PaymentTransaction PaymentTransaction;
        public PaymentData PaymentData;
        public LoyaltyData[] LoyaltyData;
    }
}
