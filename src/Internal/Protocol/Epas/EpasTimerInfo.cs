/*
 * Mutable record that keeps together a protocol message type, a timeout value, a timeout listener
 * and an ECR id. The constructor sets all four, and each one can be read or replaced later through
 * its property.
 */
using System;
using Ixdara.Vim.Api.Listeners;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    internal class EpasTimerInfo
    {
        private ProtocolMessageType type;
        private ITimeoutListener listener;
        private int timeout;
        private string ecrId;

        /// <summary>
        /// Takes the timeout before the listener, which is not the order the fields are declared
        /// in.
        /// </summary>
        public EpasTimerInfo(ProtocolMessageType type, int timeout, ITimeoutListener listener, string ecrId)
        {
            this.type = type;
            this.timeout = timeout;
            this.listener = listener;
            this.ecrId = ecrId;
        }

        public ProtocolMessageType Type
        {
            get { return type; }
            set { type = value; }
        }

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public ITimeoutListener Listener
        {
            get { return listener; }
            set { listener = value; }
        }

        public string EcrId
        {
            get { return ecrId; }
            set { ecrId = value; }
        }
    }
}
