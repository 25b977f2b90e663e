/*
 * Account states paired with JsonString strings; implicit values are Open 0, Locked 1 and Closed
 * 2.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum AccountStatus
    {
        [JsonString("open")]
        Open,
        
        [JsonString("locked")]
        Locked,
        
        [JsonString("closed")]
        Closed
    }
}
