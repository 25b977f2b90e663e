/*
 * Receives display requests; unlike input and print requests, no receiver is passed for a reply.
 */
using Ixdara.Vim.Api.DeviceRequests.Display;

namespace Ixdara.Vim.Api.Listeners
{
    public interface IDisplayRequestListener
    {
        void OnDisplayRequest(DisplayRequestData requestData);
    }
}
