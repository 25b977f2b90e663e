/*
 * Character styles paired with JsonString strings; Normal is first and so is the zero value of an
 * unset field.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum CharacterStyle
    {
        [JsonString("normal")]
        Normal,

        [JsonString("bold")]
        Bold,

        [JsonString("italic")]
        Italic,

        [JsonString("underlined")]
        Underlined
    }
}
