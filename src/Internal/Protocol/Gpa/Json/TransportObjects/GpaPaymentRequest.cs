/*
 * Payment body carried in GpaSaleToPOIRequest.PaymentRequest; its transaction uses the
 * GPA-specific amounts type.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects
{
    internal class GpaPaymentRequest
    {
        public SaleData SaleData;
        public GpaPaymentTransaction PaymentTransaction;
        public PaymentData PaymentData;
        public LoyaltyData[] LoyaltyData;
    }
}
