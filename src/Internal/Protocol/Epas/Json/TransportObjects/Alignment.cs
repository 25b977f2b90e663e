/*
 * Text alignment choices paired with JsonString strings; the attribute spells the third member
 * "centred".
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum Alignment
    {
        [JsonString("left")]
        Left,

        [JsonString("right")]
        Right,

        [JsonString("centred")]
        Centred,

        [JsonString("justified")]
        Justified
    }
}
