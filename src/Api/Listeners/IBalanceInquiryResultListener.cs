/*
 * Receives balance inquiry results, success or failure, and inherits the input, display, print and
 * timeout callbacks shared by the transaction-style listeners.
 */
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    public interface IBalanceInquiryResultListener : IInputRequestListener, IDisplayRequestListener, IPrintRequestListener, ITimeoutListener, IResultListener
    {
        void OnSuccess(BalanceInquiryResult result);

        void OnFailure(BalanceInquiryFailureResult result);
    }
}
