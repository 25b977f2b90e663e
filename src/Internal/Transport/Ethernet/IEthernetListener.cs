/*
 * Ethernet callbacks for received data, a closed connection, and failed sends with a reason
 * string.
 */
using System;

namespace Ixdara.Vim.Internal.Transport.Ethernet {
    internal interface IEthernetListener {
        void OnDataReceived(TransportData data);

        void OnConnectionClosed();

        void OnSendFailed(TransportData data, String reason);
    }
}
