/*
 * Track formats; each attribute string equals its member name exactly, underscores included, such
 * as "JIS_I" and "E_13B".
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum TrackFormat {
        [JsonString("ISO")]
        ISO,

        [JsonString("JIS_I")]
        JIS_I,

        [JsonString("JIS_II")]
        JIS_II,

        [JsonString("AAMVA")]
        AAMVA,

        [JsonString("CMC_7")]
        CMC_7,

        [JsonString("E_13B")]
        E_13B
    }
}
