/*
 * Notified with a TerminalConnectEvent when a terminal connects.
 */
using Ixdara.Vim.Api.Events;

namespace Ixdara.Vim.Api.Listeners
{
    public interface ITerminalConnectListener
    {
        void OnTerminalConnect(TerminalConnectEvent evnt);
    }
}
