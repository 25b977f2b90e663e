/*
 * Bundles one account item with its sale items and the results of operations already performed on
 * it.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account
{
    using TransportObjects.Request.Payment;

    internal class AccountDetails
    {
        public AccountItem AccountItem;

        public SaleItem[] SaleItem;
        public AccountOperationResult[] AccountOperationResult;
    }
}
