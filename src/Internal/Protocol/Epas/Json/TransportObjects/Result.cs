/*
 * Outcomes Success 0, Failure 1 and Partial 2; unlike TokenResult and TIPResult, this type adds
 * Partial.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum Result
    {
        [JsonString("success")]
        Success,

        [JsonString("failure")]
        Failure,

        [JsonString("partial")]
        Partial
    }
}
