/*
 * Server callbacks: a port it cannot listen on, or an accepted TcpClient.
 */
using System.Net.Sockets;

namespace Ixdara.Vim.Internal.ConnectionServer
{
    internal interface IServerListener
    {
        void OnUnableToListenOnPort(int portNumber);

        void OnConnect(TcpClient tcpClient);
    }
}
