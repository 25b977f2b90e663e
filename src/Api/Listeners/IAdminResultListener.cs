/*
 * Admin outcome listener: OnSuccess or OnFailure with admin results, plus input, display, print
 * and timeout callbacks inherited from its base interfaces.
 */
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    public interface IAdminResultListener : IInputRequestListener, IDisplayRequestListener, IPrintRequestListener, ITimeoutListener, IResultListener
    {
        void OnSuccess(AdminResult result);

        void OnFailure(AdminFailureResult result);
    }
}
