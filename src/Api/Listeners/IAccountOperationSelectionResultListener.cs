/*
 * Receives the outcome of an account operation selection through OnSuccess or OnFailure, and also
 * handles input, display and print requests and timeouts.
 */
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    public interface IAccountOperationSelectionResultListener : IInputRequestListener, IDisplayRequestListener, IPrintRequestListener, ITimeoutListener, IResultListener
    {
        void OnSuccess(AccountOperationSelectionResult result);

        void OnFailure(AccountOperationSelectionFailureResult result);
    }
}
