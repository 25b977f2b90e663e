/*
 * Keeps one process-wide count of connected terminals, shared by all callers through static
 * members, and caps it at the configured maximum. Increments and decrements run under one lock and
 * are refused with a log entry at the cap or at zero, so the count stays between zero and the
 * maximum. ResetCount sets it back to zero.
 */
using NLog;
using Ixdara.Vim.Internal.Global;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol
{
    internal class VimTerminalConnected
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(VimTerminalConnected).ToString());

        private static int TerminalConnected = 0;
        private static readonly object syncLock = new object();

        public static bool HasAlreadyMaxTerminalConnected()
        {
            // With no global instance the cap falls back to one; the check is an exact match and
            // is read without the lock.
            return TerminalConnected == (VimGlobal.GetInstance()?.Config.MaxNumberOfConnectedTerminals ?? 1);
        }

        public static void IncreaseCount()
        {
            lock (syncLock)
            {
                if (HasAlreadyMaxTerminalConnected())
                {
                    logger.Error("Terminal connected count is already at max level");
                    return;
                }
                TerminalConnected++;
            }
        }

        public static void DecreaseCount()
        {
            lock (syncLock)
            {
                if (TerminalConnected == 0)
                {
                    logger.Warn("Terminal connected count is already zero");
                    return;
                }

                TerminalConnected--;
            }
        }

        public static void ResetCount()
        {
            lock (syncLock)
            {
                TerminalConnected = 0;
            }
        }
    }
}
