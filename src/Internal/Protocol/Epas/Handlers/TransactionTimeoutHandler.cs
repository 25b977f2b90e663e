/*
 * Handles a transaction timeout by logging it, ending the session's service dialogue, and then
 * forwarding the timeout reason to the transaction result listener.
 */
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers
{
    internal class TransactionTimeoutHandler : ITimeoutListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(TransactionTimeoutHandler).ToString());

        private readonly ITransactionResultListener resultListener;
        private readonly EpasSession session;

        public TransactionTimeoutHandler(EpasSession session, ITransactionResultListener resultListener)
        {
            this.resultListener = resultListener;
            this.session = session;
        }

        public void OnTimeout(TimeoutReason reason)
        {
            logger.Warn("TerminalId:{0} EcrId:{1} Transaction request has timed out. Notify ECR about transaction timeout", reason.TerminalId, reason.EcrId);

            // The dialogue is ended before the listener is called, so any work the listener starts
            // runs after the session's service dialogue has been closed.
            session.EndSaleServiceDialogue();
            resultListener.OnTimeout(reason);
        }
    }
}
