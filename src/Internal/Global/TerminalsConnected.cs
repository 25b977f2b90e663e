/*
 * Keeps a process-wide count of connected terminals, capped at a maximum taken from the global
 * configuration. Callers reserve a slot with IncreaseCountUnlessAtMaximum and release it with
 * DecreaseCount. All three methods lock one shared object, so concurrent connects and disconnects
 * can neither pass the cap nor drive the count below zero.
 */
using NLog;

namespace Ixdara.Vim.Internal.Global
{
    internal static class TerminalsConnected
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(TerminalsConnected).ToString());
        /// <summary>
        /// Read once when the class is first used, so later config changes are not seen; with no
        /// global instance the cap is 1.
        /// </summary>
        private static readonly int MAX_TERMINAL_COUNT = VimGlobal.GetInstance()?.Config.MaxNumberOfConnectedTerminals ?? 1;

        private static int terminalCount = 0;
        private static readonly object syncLock = new object();

        public static bool IncreaseCountUnlessAtMaximum()
        {
            lock (syncLock)
            {
                if (terminalCount < MAX_TERMINAL_COUNT)
                {
                    terminalCount++;
                    return true;
                }

                logger.Error("Terminal count already at max level: {0}", terminalCount);
                return false;
            }
        }

        public static void DecreaseCount()
        {
            lock (syncLock)
            {
                if (terminalCount > 0)
                {
                    terminalCount--;
                    return;
                }

                logger.Warn("Terminal count already zero");
            }
        }

        public static void ResetCount()
        {
            lock (syncLock)
            {
                terminalCount = 0;
            }
        }
    }
}
