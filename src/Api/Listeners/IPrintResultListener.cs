/*
 * Outcome of a terminal print operation: success, failure or timeout.
 */
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    public interface IPrintResultListener : ITimeoutListener, IResultListener
    {
        void OnSuccess(PrintResult result);

        void OnFailure(PrintFailureResult result);
    }
}
