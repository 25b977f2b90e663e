/*
 * Reports back success or failure for a print request delivered through IPrintRequestListener.
 */
namespace Ixdara.Vim.Api.DeviceRequests.Print
{
    public interface IPrintReceiver
    {
        void PrintSuccess();

        void PrintFailure();
    }
}
