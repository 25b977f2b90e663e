/*
 * Card info outcome listener with OnSuccess and OnFailure, combined with input, display and print
 * request handling and timeouts.
 */
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    public interface ICardInfoResultListener : IInputRequestListener, IDisplayRequestListener, IPrintRequestListener, ITimeoutListener, IResultListener
    {
        void OnSuccess(CardInfoResult result);

        void OnFailure(CardInfoFailureResult result);
    }
}
