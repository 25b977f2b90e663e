/*
 * Mutable holder for one protocol timeout: the message type it applies to, its length in seconds,
 * the ITimeoutListener it carries and the ECR id it belongs to.
 */
using System;
using Ixdara.Vim.Api.Listeners;

namespace Ixdara.Vim.Internal.Protocol
{
    internal class TimerInfo
    {
        public TimerInfo(ProtocolMessageType type, int timeoutInSeconds, ITimeoutListener listener, string ecrId)
        {
            Type = type;
            TimeoutInSeconds = timeoutInSeconds;
            Listener = listener;
            EcrId = ecrId;
        }

        public ProtocolMessageType Type { get; set; }
        public int TimeoutInSeconds { get; set; }
        public ITimeoutListener Listener { get; set; }
        public string EcrId { get; set; }
    }
}
