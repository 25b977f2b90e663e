/*
 * Transport contract covering lifecycle, opening, closing and checking the connection, keep-alive,
 * listener registration, data sending and taking over another handler. SendData returns nothing,
 * while the registered listener's OnSendFailed receives the same TransportData type.
 */
namespace Ixdara.Vim.Internal.Transport {
    internal interface ITransportHandler {
        void Initialise();

        void UnInitialise();

        bool OpenConnection();

        void CloseConnection();

        bool IsConnected();

        void StartTransportKeepAlive();

        void StopTransportKeepAlive();

        void SetTransportConnectionListener(ITransportConnectionListener listener);

        void SendData(TransportData data);

        void Handover(ITransportHandler oldTransportHandler);

        TransportConnectionInfo GetTransportConnectionInfo();
    }
}
