/*
 * Handles a service dialogue timeout by logging a warning, ending the service dialogue on the
 * session, and then passing the same reason on to the wrapped listener when one was supplied.
 */
namespace Ixdara.Vim.Internal.Protocol
{
    using NLog;
    using Ixdara.Vim.Api.Listeners;
    using Ixdara.Vim.Api.Common;

    internal class DefaultServiceTimeoutHandler : ITimeoutListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(DefaultServiceTimeoutHandler).ToString());
        private readonly ISession session;
        private readonly ITimeoutListener timeoutListener;

        public DefaultServiceTimeoutHandler(ISession session, ITimeoutListener timeoutListener)
        {
            this.session = session;
            this.timeoutListener = timeoutListener;
        }

        public void OnTimeout(TimeoutReason reason)
        {
            logger.Warn("TerminalId: {0}, EcrId: {1}, Service dialogue has timed out. Notify ECR about timeout.",
                reason.TerminalId,
                reason.EcrId);

            // The dialogue is ended before any listener runs, so it is already closed on the
            // session when the ECR is notified.
            session.EndServiceDialogue();

            // A null listener is accepted at construction; in that case the timeout is only
            // recorded as an error.
            if (timeoutListener != null)
            {
                timeoutListener.OnTimeout(reason);
            }
            else
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about service dialogue timeout. No TimeoutListener available.",
                    reason.TerminalId,
                    reason.EcrId);
            }
        }
    }
}
