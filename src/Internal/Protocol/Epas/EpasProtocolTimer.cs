/*
 * Keeps at most one one-shot System.Threading.Timer per protocol message type, stored in a
 * dictionary by type. Starting a type replaces any running timer of that type, restarting changes
 * its due time, and stopping disposes it and removes it. A timer that has fired stays in the map
 * until something stops it.
 */
using NLog;
using System.Collections.Generic;
using System.Threading;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    class EpasProtocolTimer
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasProtocolTimer).ToString());

        private readonly Dictionary<ProtocolMessageType, Timer> timerTaskMap = new Dictionary<ProtocolMessageType, Timer>();

        /// <summary>
        /// Stopping first keeps Dictionary.Add from throwing on a duplicate type. Timeout.Infinite
        /// as the period makes the timer fire once, after timerInfo.Timeout milliseconds.
        /// </summary>
        internal void StartTimer(TimerCallback callback, EpasTimerInfo timerInfo)
        {
            StopTimer(timerInfo.Type);

            var timer = new Timer(callback, timerInfo, timerInfo.Timeout, Timeout.Infinite);
            timerTaskMap.Add(timerInfo.Type, timer);
        }

        internal void StopTimer(ProtocolMessageType type)
        {
            if (!timerTaskMap.ContainsKey(type))
            {
                return;
            }

            timerTaskMap[type].Dispose();
            timerTaskMap.Remove(type);
        }

        internal void RestartTimer(ProtocolMessageType type, int? timeoutInSeconds)
        {
            if (!timerTaskMap.ContainsKey(type))
            {
                logger.Warn("Failed to restart timer, timerTaskMap doesn't contain timer with type {0}", type);
                return;
            }

            // The cast throws if timeoutInSeconds is null. Otherwise 20, for example, becomes a
            // 20000 ms due time that fires once.
            timerTaskMap[type].Change((int) timeoutInSeconds * 1000, Timeout.Infinite);
        }

        internal void StopAllTimers()
        {
            foreach (var timer in timerTaskMap.Values)
            {
                timer.Dispose();
            }

            timerTaskMap.Clear();
        }
    }
}
