/*
 * Three profile levels paired with JsonString strings; Basic is the zero value.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum GenericProfile {
        [JsonString("basic")]
        Basic,

        [JsonString("standard")]
        Standard,

        [JsonString("extended")]
        Extended
    }
}
