/*
 * Item payment states, Unpaid 0 and Paid 1, with JsonString strings.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum _vf_ItemStatus
    {
        [JsonString("unpaid")]
        Unpaid,
        
        [JsonString("paid")]
        Paid
    }
}
