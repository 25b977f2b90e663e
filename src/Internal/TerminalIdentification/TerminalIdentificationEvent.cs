/*
 * Pairs a terminal's information with the acceptor through which the receiver of the event answers
 * for that terminal. Both are set once in the internal constructor and are readable only within
 * the assembly.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification
{
    using Ixdara.Vim.Api.TerminalInformation;

    internal class TerminalIdentificationEvent
    {
        private readonly TerminalInformation terminalInformation;
        private readonly ITerminalAcceptor terminalAcceptor;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal TerminalIdentificationEvent(TerminalInformation terminalInformation,
            ITerminalAcceptor terminalAcceptor)
        {
            this.terminalInformation = terminalInformation;
            this.terminalAcceptor = terminalAcceptor;
        }

        internal TerminalInformation TerminalInformation => terminalInformation;

        internal ITerminalAcceptor TerminalAcceptor => terminalAcceptor;
    }
}
