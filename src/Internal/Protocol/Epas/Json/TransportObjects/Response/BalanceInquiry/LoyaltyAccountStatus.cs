/*
 * Reports a loyalty account's balance; LoyaltyUnit is non-nullable, so when unset it reads as
 * Currency, its first member.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.BalanceInquiry
{
    using Payment;
    using Common;
    internal class LoyaltyAccountStatus
    {

        public LoyaltyAccount LoyaltyAccount;
        public decimal? CurrentBalance;
        public LoyaltyUnit LoyaltyUnit;
        public string Currency;
    }

}
