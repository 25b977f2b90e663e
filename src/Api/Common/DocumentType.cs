/*
 * Three document kinds, two of them receipts split by cashier and customer.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum DocumentType
    {
        CashierReceipt,
        CustomerReceipt,
        Document
    }
}
