/*
 * Six token failure codes, separate from the general FailureErrorType.
 */
namespace Ixdara.Vim.Api.Common.Token
{
    public enum TokenFailureErrorType
    {
        NotFound,
        UnreachableHost,
        Refusal,
        NotAllowed,
        MessageFormat,
        RetrievalFailed
    }
}
