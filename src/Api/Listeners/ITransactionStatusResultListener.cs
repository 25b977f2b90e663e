/*
 * Transaction status query outcome: success, failure or timeout callbacks, with no device request
 * handling.
 */
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Listeners
{
    public interface ITransactionStatusResultListener : ITimeoutListener, IResultListener
    {
        void OnSuccess(TransactionStatusResult result);

        void OnFailure(TransactionStatusFailureResult result);
    }
}
