/*
 * Token enrolment permission; unlike in LoyaltyHandlingType, Allowed comes first here, so it is 0.
 */
namespace Ixdara.Vim.Api.Common.Token
{
    public enum EnrolmentType
    {
        Allowed,
        Forbidden
    }
}
