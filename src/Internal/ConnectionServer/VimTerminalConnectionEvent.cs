/*
 * Carries a connecting terminal's information together with the acceptor that decides its fate, so
 * a listener can accept or reject it. Each decision is forwarded to the acceptor and then logged
 * with the terminal's serial number.
 */
using NLog;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.TerminalIdentification;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol;

namespace Ixdara.Vim.Internal.ConnectionServer
{
    class VimTerminalConnectionEvent
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(VimTerminalConnectionEvent).ToString());

        private readonly TerminalInformation terminalInformation;
        private readonly IVimTerminalAcceptor terminalAcceptor;

        internal VimTerminalConnectionEvent(TerminalInformation terminalInformation, IVimTerminalAcceptor terminalAcceptor)
        {
            this.terminalInformation = terminalInformation;
            this.terminalAcceptor = terminalAcceptor;
        }

        internal TerminalInformation TerminalInformation
        {
            get
            {
                return terminalInformation;
            }
        }

        internal IVimTerminalAcceptor TerminalAcceptor
        {
            get
            {
                return terminalAcceptor;
            }
        }

        /// <summary>
        /// The log line is written only after Accept returns, so an exception from the acceptor
        /// leaves no acceptance logged.
        /// </summary>
        public void AcceptTerminal()
        {
            terminalAcceptor.Accept();
            logger.Info("Terminal accepted: {0}", terminalInformation.SerialNumber);
        }
        public void RejectTerminal()
        {
            terminalAcceptor.Reject();
            logger.Info("Terminal rejected: {0}", terminalInformation.SerialNumber);
        }
    }
}
