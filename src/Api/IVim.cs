/*
 * Entry interface for setting and removing a terminal connect listener, adding and removing Vim
 * listeners by instance, initialising and uninitialising, and creating a terminal from
 * TerminalInformation.
 */
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.TerminalInformation;

namespace Ixdara.Vim.Api
{
    public interface IVim
    {
        void SetTerminalConnectListener(ITerminalConnectListener listener);

        void RemoveTerminalConnectListener();

        void AddVimListener(IVimListener listener);

        void RemoveVimListener(IVimListener listener);

        void Initialise();

        void UnInitialise();

        void CreateTerminal(TerminalInformation.TerminalInformation terminalInformation);
    }
}
