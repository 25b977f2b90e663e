/*
 * Abstracts one transport with paired calls: Initialise and UnInitialise, OpenConnection (which
 * returns success as a bool) and CloseConnection, and start and stop of keep-alive. It sends
 * VimTransportData, accepts an IVimTransportConnectionListener, and can hand over to another
 * handler.
 */
namespace Ixdara.Vim.Internal.Transport
{
    interface IVimTransportHandler
    {
        void Initialise();
        void UnInitialise();

        bool OpenConnection();
        void CloseConnection();

        void StartTransportKeepAlive();
        void StopTransportKeepAlive();

        void SetTransportConnectionListener(IVimTransportConnectionListener listener);

        void SendData(VimTransportData data);

        void Handover(IVimTransportHandler otherTransportHandler);

        VimTransportConnectionInfo GetTransportConnectionInfo();
    }
}
