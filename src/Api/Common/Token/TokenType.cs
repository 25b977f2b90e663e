/*
 * Token scope: per transaction or per customer.
 */
namespace Ixdara.Vim.Api.Common.Token
{
    public enum TokenType
    {
        Transaction,
        Customer
    }
}
