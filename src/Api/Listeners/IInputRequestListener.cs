/*
 * Receives input requests together with an IInputReceiver for the answer, and is told when an
 * input request is aborted.
 */
using Ixdara.Vim.Api.DeviceRequests.Input;

namespace Ixdara.Vim.Api.Listeners
{
    public interface IInputRequestListener
    {
        void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver);

        void OnInputRequestAborted(InputRequestAbortedData requestAbortedData);
    }
}
