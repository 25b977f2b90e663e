/*
 * Handles a device dialogue timeout by logging a warning, ending the device dialogue on the
 * session, and then passing the same reason on to the wrapped listener when one was supplied.
 */
namespace Ixdara.Vim.Internal.Protocol
{
    using NLog;
    using Ixdara.Vim.Api.Listeners;
    using Ixdara.Vim.Api.Common;

    internal class DefaultDeviceTimeoutHandler : ITimeoutListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(DefaultDeviceTimeoutHandler).ToString());
        private readonly ISession session;
        private readonly ITimeoutListener timeoutListener;

        public DefaultDeviceTimeoutHandler(ISession session, ITimeoutListener timeoutListener)
        {
            this.session = session;
            this.timeoutListener = timeoutListener;
        }

        public void OnTimeout(TimeoutReason reason)
        {
            logger.Warn("TerminalId: {0}, EcrId: {1}, Device dialogue has timed out. Notify ECR about timeout.",
                reason.TerminalId,
                reason.EcrId);

            // The dialogue is ended before any listener runs, so it is already closed on the
            // session when the ECR is notified.
            session.EndDeviceDialogue();

            // A null listener is accepted at construction; in that case the timeout is only
            // recorded as an error.
            if (timeoutListener != null)
            {
                timeoutListener.OnTimeout(reason);
            }
            else
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about device dialogue timeout. No TimeoutListener available.",
                    reason.TerminalId,
                    reason.EcrId);
            }
        }
    }
}
