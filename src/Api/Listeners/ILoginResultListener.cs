/*
 * Login outcome listener with success, failure and timeout callbacks.
 */
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    public interface ILoginResultListener : ITimeoutListener, IResultListener
    {
        void OnSuccess(LoginResult result);

        void OnFailure(LoginFailureResult result);
    }
}
