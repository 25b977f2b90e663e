/*
 * Callbacks for identification received, terminal accepted and terminal rejected; only the
 * accepted callback also receives an ITransportHandler alongside the TerminalInformation.
 */
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Transport;

namespace Ixdara.Vim.Internal.TerminalIdentification {
    internal interface ITerminalIdentificationListener {
        void OnTerminalIdentificationReceived(TerminalIdentificationEvent evnt);

        void OnTerminalAccepted(TerminalInformation terminalInformation, ITransportHandler transportHandler);

        void OnTerminalRejected(TerminalInformation terminalInformation);
    }
}
