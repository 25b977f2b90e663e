/*
 * Four error-correction levels; the single-letter members carry the attribute strings "light",
 * "medium", "quartile" and "high", in that order from 0.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum QRCodeErrorCorrection {
        [JsonString("light")]
        L,

        [JsonString("medium")]
        M,

        [JsonString("quartile")]
        Q,

        [JsonString("high")]
        H
    }
}
