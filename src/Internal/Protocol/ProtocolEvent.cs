/*
 * Immutable record of a protocol event: its type, a string payload and its timeout settings, all
 * fixed by the constructor.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol
{
    internal class ProtocolEvent
    {
        internal ProtocolEventType Type { get; private set; }
        internal string Load { get; private set; }
        internal ProtocolTimeout Timeout { get; private set; }

        internal ProtocolEvent(ProtocolEventType type, string load, ProtocolTimeout timeout)
        {
            Type = type;
            Load = load;
            Timeout = timeout;
        }
    }
}
