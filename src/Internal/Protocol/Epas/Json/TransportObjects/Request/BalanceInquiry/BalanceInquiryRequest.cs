/*
 * Requests a balance for a payment account, a loyalty account, or both, each as an optional nested
 * request.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.BalanceInquiry {
    internal class BalanceInquiryRequest {
        public PaymentAccountReq PaymentAccountReq;
        public LoyaltyAccountReq LoyaltyAccountReq;
    }
}
