/*
 * Two character widths; the attribute strings are hyphenated, and SingleWidth is the zero value.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum CharacterWidth
    {
        [JsonString("single-width")]
        SingleWidth,

        [JsonString("double-width")]
        DoubleWidth
    }
}
