/*
 * Offers an array of account items from which one is to be selected.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account
{
    internal class AccountSelectionRequest
    {
        public AccountItem[] AccountItem;
    }
}
