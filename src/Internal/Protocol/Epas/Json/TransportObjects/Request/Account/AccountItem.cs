/*
 * Describes a sale account with its identifier, status, lock owner, operator, currency and
 * amounts.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account
{
    using TransportObjects.Common.Account;
    using TransportObjects.Common;
    internal class AccountItem
    {
        public SaleAccountID SaleAccountID;
        /// <summary>
        /// Written in full because both imported namespaces declare an AccountStatus.
        /// </summary>
        public TransportObjects.Common.Account.AccountStatus AccountStatus;
        public string AccountLockedBy;
        public string OperatorID;
        public string Currency;
        /// <summary>
        /// Non-nullable, so zero when unset, while RemainingAmount may be null.
        /// </summary>
        public decimal TotalAmount;
        public decimal? RemainingAmount;
    }
}
