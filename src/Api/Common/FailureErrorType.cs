/*
 * Fifteen general failure error codes; TokenFailureErrorType repeats some names, such as NotFound
 * and Refusal, as a separate enum.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum FailureErrorType
    {
        MessageFormat,
        LoggedOut,
        UnavailableService,
        Busy,
        TemporaryUnavailable,
        NotAllowed,
        Cancel,
        Aborted,
        NotFound,
        InvalidCard,
        WrongPIN,
        PaymentRestriction,
        UnreachableHost,
        Refusal,
        InProgress
    }
}
