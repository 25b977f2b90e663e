using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Account
{
    /// <summary>
    /// Filter for account lookups; AccountStatus is an array, so several statuses may be given.
    /// </summary>
    internal class AccountSearchCriteria
    {
        /// <summary>
        ///     Account status
        /// </summary>
        public AccountStatus[] AccountStatus;

        /// <summary>
        ///     Operator ID
        /// </summary>
        public string OperatorID;
    }
}
