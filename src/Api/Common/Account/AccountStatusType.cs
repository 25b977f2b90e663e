/*
 * Account states a search can filter on through AccountSearchCriteria.AddAccountStatus.
 */
namespace Ixdara.Vim.Api.Common.Account
{
    public enum AccountStatusType
    {
        Open,
        Locked,
        Closed
    }
}
