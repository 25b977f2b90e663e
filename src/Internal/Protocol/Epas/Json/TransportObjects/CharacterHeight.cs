/*
 * Character heights; the attribute strings use hyphens ("single-height") that the member names
 * drop, and SingleHeight is the zero value.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum CharacterHeight
    {
        [JsonString("single-height")]
        SingleHeight,

        [JsonString("double-height")]
        DoubleHeight,

        [JsonString("half-height")]
        HalfHeight
    }
}
