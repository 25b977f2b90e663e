/*
 * Presents account details and the result of the current account operation for the next selection.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account
{
    internal class AccountOperationSelectionRequest
    {
        public AccountDetails AccountDetails;

        public CurrentAccountOperationResult CurrentAccountOperationResult;
    }
}
