/*
 * Input operation outcome, success or failure, plus timeout handling.
 */
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    public interface IInputResultListener : ITimeoutListener, IResultListener
    {
        void OnSuccess(InputResult result);

        void OnFailure(InputFailureResult result);
    }
}
