/*
 * Eight colours, each paired with the lower-case string in its JsonString attribute; White is
 * first, so an unset Color field holds White rather than Black.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum Color
    {
        [JsonString("white")]
        White,

        [JsonString("black")]
        Black,

        [JsonString("red")]
        Red,

        [JsonString("green")]
        Green,

        [JsonString("blue")]
        Blue,

        [JsonString("yellow")]
        Yellow,

        [JsonString("magenta")]
        Magenta,

        [JsonString("cyan")]
        Cyan
    }
}
