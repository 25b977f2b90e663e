/*
 * Mutable bundle describing one timer: which message type it covers, its timeout value, the
 * listener to notify and the ECR id it belongs to.
 */
using Ixdara.Vim.Api.Listeners;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    class VimEpasTimerInfo
    {
        private VimProtocolMessageType type;
        private ITimeoutListener listener;
        private int timeout;
        private string ecrId;

        /// <summary>
        /// Stores the arguments as given; nothing is checked, so a null listener or id is kept.
        /// </summary>
        public VimEpasTimerInfo(VimProtocolMessageType Type, int Timeout, ITimeoutListener Listener, string EcrId)
        {
            type = Type;
            timeout = Timeout;
            listener = Listener;
            ecrId = EcrId;
        }

        public VimProtocolMessageType Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
            }
        }

        /// <summary>
        /// No unit is fixed here; the value is only stored and returned.
        /// </summary>
        public int Timeout
        {
            get
            {
                return timeout;
            }

            set
            {
                timeout = value;
            }
        }

        public ITimeoutListener Listener
        {
            get
            {
                return listener;
            }

            set
            {
                listener = value;
            }
        }

        public string EcrId
        {
            get
            {
                return ecrId;
            }

            set
            {
                ecrId = value;
            }
        }
    }
}
