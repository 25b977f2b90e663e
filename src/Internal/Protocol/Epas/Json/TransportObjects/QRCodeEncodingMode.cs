/*
 * QR code encoding modes paired with JsonString strings, numbered in declaration order from
 * Numeric 0 through Kanji 3.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum QRCodeEncodingMode {
        [JsonString("numeric")]
        Numeric,

        [JsonString("alphanumeric")]
        Alphanumeric,

        [JsonString("binary")]
        Binary,

        [JsonString("kanji")]
        Kanji
    }
}
