/*
 * Callbacks the connection server relies on: a port it cannot listen on, terminal connection and
 * ready events, and a query for whether a terminal is already connected.
 */
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol;

namespace Ixdara.Vim.Internal.ConnectionServer
{
    interface IVimConnectionListener
    {
        void OnUnableToListenToConnection(int portNumber);

        void OnTerminalConnectionEventHandler(VimTerminalConnectionEvent Event);

        void OnTerminalReadyEventHandler(VimTerminalReady Event);

        bool IsTerminalAlreadyConnected(TerminalInformation terminalInformation);
    }
}
