using NLog;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Internal.Protocol
{
    /// <summary>
    /// Class that handles transaction timeout in protocol
    /// layer. Main purpose of this is to end service 
    /// dialogue in case of transaction timeout happened
    /// since ecr is not informed about timer in api layer
    /// </summary>
    internal class TransactionTimeoutHandler : ITimeoutListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(TransactionTimeoutHandler).ToString());
        private readonly ITransactionResultListener resultListener;
        private readonly ISession session;

        public TransactionTimeoutHandler(ISession session, ITransactionResultListener resultListener)
        {
            this.resultListener = resultListener;
            this.session = session;
        }

        /// <summary>
        /// Ends the service dialogue first so the session is free again even when no listener can
        /// be told.
        /// </summary>
        public void OnTimeout(TimeoutReason reason)
        {
            logger.Warn("TerminalId: {0}, EcrId: {1}, Transaction dialogue has timed out. Notify ECR about timeout.",
                reason.TerminalId, reason.EcrId);
            // Runs on the timer callback thread, not the caller's thread.
            session.EndServiceDialogue();
            // A null listener is accepted by the constructor, so the register may never hear of
            // the timeout; that case is only logged.
            if (resultListener != null)
            {
                resultListener.OnTimeout(reason);
            } else
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about transaction dialogue timeout. No TimeoutListener available.",
                reason.TerminalId, reason.EcrId);
            }
        }
    }
}
