/*
 * Gets a TransactionResult or a TransactionFailureResult, the same types AccountOperationResult
 * holds one of, and also handles input, display, print and timeout callbacks.
 */
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    public interface ITransactionResultListener : IInputRequestListener, IDisplayRequestListener, IPrintRequestListener, ITimeoutListener, IResultListener
    {
        void OnSuccess(TransactionResult result);

        void OnFailure(TransactionFailureResult result);
    }
}
