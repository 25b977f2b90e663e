/*
 * Token request outcome: Success or Failure.
 */
namespace Ixdara.Vim.Api.Common.Token
{
    public enum TokenResultType
    {
        Success,
        Failure
    }
}
