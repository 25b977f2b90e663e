/*
 * Handles a service request timeout by logging a warning with the terminal and ECR ids, calling
 * EndSaleServiceDialogue on the shared EpasSession, and then passing the same reason to an
 * optional outer listener. Because the session call comes first, the outer listener runs only
 * after EndSaleServiceDialogue has returned.
 */
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers
{
    /// <summary>
    /// Handler that manages session during service timeouts
    /// </summary>
    internal class DefaultServiceTimeoutHandler : ITimeoutListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(DefaultServiceTimeoutHandler).ToString());
        private readonly ITimeoutListener timeoutListener;
        private readonly EpasSession session;

        public DefaultServiceTimeoutHandler(EpasSession session, ITimeoutListener timeoutListener)
        {
            this.session = session;
            this.timeoutListener = timeoutListener;
        }

        public void OnTimeout(TimeoutReason reason)
        {
            logger.Warn("TerminalId:{0} EcrId:{1} Service request has timed out. Notify ECR about service timeout",
                reason.TerminalId, reason.EcrId);
            session.EndSaleServiceDialogue();

            // A null listener is accepted by the constructor, and the handler then only logs and
            // ends the service dialogue.
            if (timeoutListener != null)
            {
                timeoutListener.OnTimeout(reason);
            }
        }
    }
}
