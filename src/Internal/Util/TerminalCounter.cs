/*
 * Counts terminals against a maximum fixed at construction, with every read and write of the count
 * made under one lock. There are two ways to increment: one refuses at the limit, and the other
 * always counts and reports whether the limit is exceeded. Decrements stop at zero, and a reset
 * clears the count.
 */
namespace Ixdara.Vim.Internal.Util
{
    internal class TerminalCounter
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(TerminalCounter).ToString());
        private readonly int maxTerminalCount;
        private int terminalCount;
        /// <summary>
        /// Every method shares this lock, so each comparison and its update happen as one step.
        /// </summary>
        private readonly object syncLock = new object();

        public TerminalCounter(int maxTerminalCount)
        {
            this.maxTerminalCount = maxTerminalCount;
        }

        /// <summary>
        /// Increase counter unless we are already at the limit
        /// </summary>
        /// <returns>
        /// false if already at limit and not increased, true otherwise.
        /// </returns>
        public bool IncreaseCountUnlessAtLimit()
        {
            lock(syncLock)
            {
                // For example, with a maximum of 3 and a count of 3, the count stays unchanged and
                // false is returned.
                if(terminalCount < maxTerminalCount)
                {
                    terminalCount++;
                    return true;
                }
                return false;
            }
        }

        public bool IncreaseCountAndCheckLimit()
        {
            lock(syncLock)
            {
                // This increments even past the limit. With a maximum of 2 and a count of 2, the
                // count becomes 3 and false is returned, and it stays at 3 until it is decreased
                // or reset.
                terminalCount++;
                return terminalCount <= maxTerminalCount;
            }
        }

        public void DecreaseCount()
        {
            lock(syncLock)
            {
                // The count never goes below zero; an extra decrease is only logged.
                if(terminalCount > 0)
                {
                    terminalCount--;
                    return;
                }
                logger.Warn("Terminal count already zero");
            }
        }

        public void ResetCount()
        {
            lock(syncLock)
            {
                terminalCount = 0;
            }
        }
    }
}
