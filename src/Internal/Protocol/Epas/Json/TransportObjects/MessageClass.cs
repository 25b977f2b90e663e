/*
 * Message classes; Service is 0, Device 1 and Event 2, each with a JsonString string.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum MessageClass
    {
        [JsonString("service")]
        Service,
        
        [JsonString("device")]
        Device,

        [JsonString("event")]
        Event
    }
}
