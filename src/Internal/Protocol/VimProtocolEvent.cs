/*
 * Carries protocol events between components. Each event has a type fixed at construction, plus a
 * string payload and an optional timeout that can be set later and stay null until assigned. The
 * timeout record cannot change after construction and bundles the message type it applies to, its
 * length in seconds, the listener to notify and an ECR identifier.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol
{
    internal class VimProtocolEvent
    {
        private readonly VimProtocolEventType type;
        private string load;
        private VimProtocolTimeout timeout;

        internal VimProtocolEventType Type => type;

        internal string Load { get => load; set => load = value; }
        internal VimProtocolTimeout Timeout { get => timeout; set => timeout = value; }

        internal VimProtocolEvent(VimProtocolEventType type)
        {
            this.type = type;
        }
    }

    internal class VimProtocolTimeout
    {
        private readonly VimProtocolMessageType messageType;
        private readonly Api.Listeners.ITimeoutListener timeoutListener;
        private readonly int timeoutInSeconds;
        private readonly string ecrId;

        public VimProtocolTimeout(VimProtocolMessageType messageType, int timeoutInSeconds, Api.Listeners.ITimeoutListener timeoutListener, string ecrId)
        {
            this.messageType = messageType;
            this.timeoutInSeconds = timeoutInSeconds;
            this.timeoutListener = timeoutListener;
            this.ecrId = ecrId;
        }

        public VimProtocolMessageType MessageType => messageType;
        public int TimeoutInSeconds => timeoutInSeconds;
        public Api.Listeners.ITimeoutListener TimeoutListener => timeoutListener;
        public string EcrId => ecrId;
    }
}
