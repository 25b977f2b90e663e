/*
 * Returns the response outcome and the identifier of the selected sale account.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Account
{
    using Common.Account;

    internal class AccountSelectionResponse
    {
        public Response Response;
        public SaleAccountID SaleAccountID;
    }
}
