/*
 * Transport callbacks: the same three as IEthernetListener, plus OnConnectFailed for a connection
 * that could not be made.
 */
using System;

namespace Ixdara.Vim.Internal.Transport {
    internal interface ITransportConnectionListener {
        void OnConnectFailed();

        void OnDataReceived(TransportData data);

        void OnSendFailed(TransportData data, String reason);

        void OnConnectionClosed();
    }
}
