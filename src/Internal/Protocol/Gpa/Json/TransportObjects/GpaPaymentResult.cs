/*
 * Payment result inside GpaPaymentResponse. The nullable type and flags stay null when the JSON
 * omits them, and null fields are left out when serialised.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects
{
    internal class GpaPaymentResult
    {
        public PaymentType? PaymentType;
        public PaymentInstrumentData PaymentInstrumentData;
        public AmountsResp AmountsResp;
        public bool? MerchantOverrideFlag;
        public bool? OnlineFlag;
        public AuthenticationMethod[] AuthenticationMethod;
        public PaymentAcquirerData PaymentAcquirerData;
    }
}
