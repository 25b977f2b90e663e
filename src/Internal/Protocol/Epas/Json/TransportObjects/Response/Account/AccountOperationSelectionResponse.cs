/*
 * Returns the response outcome, the selected sale account and data for the operation chosen on it.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Account
{
    using Common.Account;

    internal class AccountOperationSelectionResponse
    {
        public Response Response;
        public SaleAccountID SaleAccountID;
        public AccountOperationData AccountOperationData;
    }
}
