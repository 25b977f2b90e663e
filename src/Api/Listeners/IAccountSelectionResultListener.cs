/*
 * Gets an account selection's success or failure result and, through its base interfaces, also
 * answers input, display and print requests and timeouts.
 */
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    public interface IAccountSelectionResultListener : IInputRequestListener, IDisplayRequestListener, IPrintRequestListener, ITimeoutListener, IResultListener
    {
        void OnSuccess(AccountSelectionResult result);

        void OnFailure(AccountSelectionFailureResult result);
    }
}
