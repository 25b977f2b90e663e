/*
 * Immutable bundle of what a protocol timer needs: the message type, the delay in seconds, the
 * listener to notify and the ecrId it concerns.
 */
using Ixdara.Vim.Api.Listeners;

namespace Ixdara.Vim.Internal.Protocol
{
    internal class ProtocolTimeout
    {

        private readonly ProtocolMessageType messageType;
        private readonly ITimeoutListener timeoutListener;
        private readonly int timeoutInSeconds;
        private readonly string ecrId;

        public ProtocolTimeout(ProtocolMessageType messageType, int timeoutInSeconds, ITimeoutListener timeoutListener, string ecrId)
        {
            this.messageType = messageType;
            this.timeoutInSeconds = timeoutInSeconds;
            this.timeoutListener = timeoutListener;
            this.ecrId = ecrId;
        }

        public ProtocolMessageType MessageType { get => messageType; }

        /// <summary>
        /// ProtocolTimer keys timers by MessageType and multiplies this by 1000 for a one-shot
        /// delay, so 30 gives 30000 ms.
        /// </summary>
        public int TimeoutInSeconds { get => timeoutInSeconds; }

        public ITimeoutListener TimeoutListener { get => timeoutListener; }

        public string EcrId { get => ecrId; }
    }
}
