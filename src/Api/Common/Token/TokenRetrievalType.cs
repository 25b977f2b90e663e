/*
 * Whether a token is created when none exists or only retrieved.
 */
namespace Ixdara.Vim.Api.Common.Token
{
    public enum TokenRetrievalType
    {
        CreateIfNotExisting,
        RetrieveOnly
    }
}
