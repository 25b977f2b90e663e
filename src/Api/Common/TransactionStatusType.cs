/*
 * Two transaction status kinds: Payment and Reversal.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum TransactionStatusType
    {
        Payment,
        Reversal
    }
}
