/*
 * Reconciliation outcome listener with success and failure callbacks, which also inherits input,
 * display and print request handling and timeouts.
 */
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    public interface IReconciliationResultListener : IInputRequestListener, IDisplayRequestListener, IPrintRequestListener, ITimeoutListener, IResultListener
    {
        void OnSuccess(ReconciliationResult result);

        void OnFailure(ReconciliationFailureResult result);
    }
}
