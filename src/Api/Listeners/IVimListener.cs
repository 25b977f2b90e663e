/*
 * Notified when a terminal is ready and when a Vim error occurs.
 */
using Ixdara.Vim.Api.Events;

namespace Ixdara.Vim.Api.Listeners
{
    public interface IVimListener
    {
        void OnTerminalReady(TerminalReadyEvent evnt);

        void OnVimError(VimErrorEvent evnt);
    }
}
