/*
 * Keeps at most one timer per protocol message type, so a device timer and a service timer can run
 * side by side. Starting a timer for a type disposes whatever timer that type had before.
 */
using System.Collections.Generic;

using NLog;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    using System.Threading;

    internal class VimEpasProtocolTimer
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(VimEpasProtocolTimer).ToString());

        private readonly Dictionary<VimProtocolMessageType, Timer> timerTaskMap = new Dictionary<VimProtocolMessageType, Timer>();

        internal void StartTimer(VimProtocolMessageType type, Timer timerTask, int timeoutInSeconds)
        {
            StopTimer(type);

            timerTaskMap.Add(type, timerTask);
        }

        internal void StopTimer(VimProtocolMessageType type)
        {
            if (!timerTaskMap.ContainsKey(type))
            {
                return;
            }

            // Disposing before removal keeps the old timer from firing again.
            timerTaskMap[type].Dispose();
            timerTaskMap.Remove(type);
        }

        internal void RestartTimer(VimProtocolMessageType type, int? timeoutInSeconds)
        {
            if (!timerTaskMap.ContainsKey(type))
            {
                logger.Warn("Failed to restart timer, timerTaskMap doesn't contain timer with type {0}",type);
                return;
            }

            // One-shot reschedule: 60 becomes a due time of 60000 ms with period -1, so it fires
            // once; a null timeout throws InvalidOperationException.
            timerTaskMap[type].Change(timeoutInSeconds.Value * 1000, -1);
        }

        internal void StopAllTimers()
        {
            foreach (Timer timer in timerTaskMap.Values)
            {
                timer.Dispose();
            }

            timerTaskMap.Clear();
        }
    }
}
