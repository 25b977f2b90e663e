using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.TerminalIdentification;

namespace Ixdara.Vim.Api.Events
{
    /// <summary>
    /// Event informing that the terminal is trying to connect. It contains
    /// information about the terminal and possibility to accept or reject the connection.
    /// </summary>
    public class TerminalConnectEvent
    {
        private readonly Ixdara.Vim.Api.TerminalInformation.TerminalInformation terminalInformation;
        public Ixdara.Vim.Api.TerminalInformation.TerminalInformation TerminalInformation 
        {
            get { return this.terminalInformation; } 
        }

        /// <summary>
        /// The acceptor is the only way back to the connection, so Accept and Reject act on the
        /// connection that raised this event.
        /// </summary>
        private readonly ITerminalAcceptor terminalAcceptor;

        /// <param name="source">a source part of the connection to accept the terminal.</param>
        /// <param name="terminalInformation">a <see cref="Ixdara.Vim.Api.TerminalInformation.TerminalInformation"/> of terminal to be accepted.</param>
        internal TerminalConnectEvent(ITerminalAcceptor source, Ixdara.Vim.Api.TerminalInformation.TerminalInformation terminalInformation)
        {
            this.terminalAcceptor = source;
            this.terminalInformation = terminalInformation;
        }

        /// <summary>
        /// <note type="note">Long blocking method which should not be called within a callback.</note>
        /// Accepts the connection from terminal and Terminal instance will
        /// be available as <see cref="TerminalReadyEvent"/>.
        /// </summary>
        /// <exception cref="VimDeviceException">on device communication error.</exception>
        /// <exception cref="System.Threading.ThreadInterruptedException">if calling thread was interrupted.</exception>
        public void AcceptTerminal()
        {
            // Blocks until the acceptor returns, so calling it from the event callback thread can
            // stall further event delivery.
            this.terminalAcceptor.Accept();
        }

        /// <summary>
        /// Rejects the connection from terminal.
        /// </summary>
        public void RejectTerminal()
        {
            this.terminalAcceptor.Reject();
        }

        public override string ToString()
        {
            return "TerminalConnectEvent{" +
                    "terminalInformation=" + this.terminalInformation?.ToString() +
                    '}';
        }
    }
}
