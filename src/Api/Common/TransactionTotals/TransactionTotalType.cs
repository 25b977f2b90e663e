/*
 * Categories of transaction totals: debit, credit, their reversals and cash advance.
 */
namespace Ixdara.Vim.Api.Common.TransactionTotals
{
    public enum TransactionTotalType
    {
        Debit,
        Credit,
        ReverseDebit,
        ReverseCredit,
        CashAdvance
    }
}
