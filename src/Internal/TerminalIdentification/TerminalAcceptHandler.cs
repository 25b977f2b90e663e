/*
 * Binds one terminal's information to the identification handler, so that whoever holds it as an
 * ITerminalAcceptor can accept or reject that terminal without knowing either of them. Each
 * decision is logged with the serial number and then forwarded to the handler.
 */
using NLog;

namespace Ixdara.Vim.Internal.TerminalIdentification
{
    using Ixdara.Vim.Api.TerminalInformation;

    internal class TerminalAcceptHandler : ITerminalAcceptor
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(TerminalAcceptHandler).ToString());
        private readonly TerminalInformation terminalInformation;
        private readonly TerminalIdentificationHandler identificationHandler;

        public TerminalAcceptHandler(TerminalInformation terminalInformation,
            TerminalIdentificationHandler identificationHandler)
        {
            this.terminalInformation = terminalInformation;
            this.identificationHandler = identificationHandler;
        }

        public void Accept()
        {
            logger.Info("Terminal accepted: {0}", terminalInformation.SerialNumber);
            // The handler receives the same information object given at construction, which tells
            // it which terminal the decision belongs to.
            identificationHandler.TerminalAccept(terminalInformation);
        }

        public void Reject()
        {
            logger.Info("Terminal rejected: {0}", terminalInformation.SerialNumber);
            identificationHandler.TerminalReject(terminalInformation);
        }
    }
}
