/*
 * Message kinds, Request 0, Response 1 and Notification 2, paired with JsonString strings.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum MessageType
    {
        [JsonString("request")]
        Request,
        
        [JsonString("response")]
        Response,

        [JsonString("notification")]
        Notification
    }
}
