/*
 * Returns the response outcome with payment and loyalty account balances, either of which may be
 * null.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.BalanceInquiry
{
    internal class BalanceInquiryResponse {
        public Response Response;
        public PaymentAccountStatus PaymentAccountStatus;
        public LoyaltyAccountStatus LoyaltyAccountStatus;
    }
}
