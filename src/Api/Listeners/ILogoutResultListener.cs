/*
 * Logout outcome listener with success, failure and timeout callbacks.
 */
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    public interface ILogoutResultListener : IResultListener, ITimeoutListener
    {
        void OnSuccess(LogoutResult result);

        void OnFailure(LogoutFailureResult result);
    }
}
