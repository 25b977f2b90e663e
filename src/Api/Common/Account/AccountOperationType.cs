/*
 * Operation kinds carried by AccountOperationResult and CurrentAccountOperationResult.
 */
namespace Ixdara.Vim.Api.Common.Account
{
    public enum AccountOperationType
    {
        CompletePayment,
        PartialPayment,
        PrintAccount,
        PrintReceipt
    }
}
