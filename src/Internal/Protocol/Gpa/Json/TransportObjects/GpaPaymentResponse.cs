/*
 * Payment body read from GpaSaleToPOIResponse.PaymentResponse. For the Payment category, the
 * envelope's check requires only Response to be non-null, so every other field may be absent.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects
{
    internal class GpaPaymentResponse
    {
        public Response Response;
        public SaleData SaleData;
        public POIData POIData;
        public GpaPaymentResult PaymentResult;
        public LoyaltyResult[] LoyaltyResult;
        public PaymentReceipt[] PaymentReceipt;
        public _vf_Token[] _vf_Token;
        public _vf_TokenResponse[] _vf_TokenResponse;
    }
}
