using System.Net.Sockets;
using System.Threading.Tasks;

namespace Ixdara.Vim.CompactFramework.Helpers
{
    /// <summary>
    /// Helper class to allow async accepting of new connections
    /// </summary>
    static class TcpHelper
    {
        /// <summary>
        /// Runs the blocking accept on a pool thread; the task faults if the listener is stopped.
        /// </summary>
        internal static Task<TcpClient> AcceptTcpClientAsync(this TcpListener tcpListener)
        {
            return Task.Factory.StartNew<TcpClient>(() => tcpListener.AcceptTcpClient());
        }
    }
}
