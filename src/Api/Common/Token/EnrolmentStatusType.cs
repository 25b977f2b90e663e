/*
 * Token enrolment outcomes: enrolled, already enrolled, or rejected or failed.
 */
namespace Ixdara.Vim.Api.Common.Token
{
    public enum EnrolmentStatusType
    {
        EnrolmentOccurred,
        AlreadyEnrolled,
        RejectedByCardholder,
        RejectedByProvider,
        FailedByProvider
    }
}
