using NLog;
using System.Collections.Generic;
using System.Threading;

namespace Ixdara.Vim.Internal.Protocol
{
    internal class ProtocolTimer
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(ProtocolTimer).ToString());
        private readonly Dictionary<ProtocolMessageType, Timer> timerTaskMap = new Dictionary<ProtocolMessageType, Timer>();
        private readonly object syncLock = new object();

        /// <summary>
        /// Start new timer for specific message type. In scenario where single ecr 
        /// send multiple request at once, only one timer for each message type 
        /// will be created. E.g ecr1 and ecr2 sending S40 at same time
        /// only S40 timer will be created
        ///</summary>
        internal void StartTimer(ProtocolTimeout timeout, TimerCallback callback)
        {
            // StopTimer re-enters this same lock, which Monitor allows on the same thread.
            lock (syncLock)
            {
                // Replaces any running timer of this type; without it Dictionary.Add would throw
                // on the duplicate key.
                StopTimer(timeout.MessageType);

                // Fires once: due time is seconds times 1000, e.g. 30 gives 30000 ms, and the
                // period is Infinite.
                Timer timeoutTimer = new Timer(callback, 
                    timeout,
                    timeout.TimeoutInSeconds * 1000, Timeout.Infinite);
                timerTaskMap.Add(timeout.MessageType, timeoutTimer);
            }
        }

        internal void StopTimer(ProtocolMessageType type)
        {
            lock (syncLock)
            {
                if (timerTaskMap.ContainsKey(type))
                {
                    timerTaskMap[type].Dispose();
                    timerTaskMap.Remove(type);
                }
            }
        }

        /// <summary>
        /// Only reschedules an existing timer and never creates one; a null timeoutInSeconds throws
        /// on .Value.
        /// </summary>
        internal void RestartTimer(ProtocolMessageType type, int? timeoutInSeconds)
        {
            lock (syncLock)
            {
                if (timerTaskMap.ContainsKey(type))
                {
                    // Change resets the single-shot due time from now, so the countdown starts
                    // over in full.
                    timerTaskMap[type].Change(timeoutInSeconds.Value * 1000, Timeout.Infinite);
                }
                else
                {
                    logger.Warn("Failed to restart timer, timerTaskMap doesn't contain timer with type {0}", type);
                }
            }
        }

        /// <summary>
        /// Disposes every timer under the lock so no new one can be added midway.
        /// </summary>
        internal void StopAllTimers()
        {
            lock (syncLock)
            {
                foreach (Timer timerTask in timerTaskMap.Values)
                {
                    timerTask.Dispose();
                }

                timerTaskMap.Clear();
            }
        }
    }
}
