/*
 * Receives print requests with an IPrintReceiver to report success or failure.
 */
using Ixdara.Vim.Api.DeviceRequests.Print;

namespace Ixdara.Vim.Api.Listeners
{
    public interface IPrintRequestListener
    {
        void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver);
    }
}
