/*
 * Information qualifiers, each paired with a JsonString string and numbered Status 0 to Voucher 8;
 * "document" and "voucher" also appear in DocumentQualifier, where they are 3 and 4.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum InfoQualify {
        [JsonString("status")]
        Status,

        [JsonString("error")]
        Error,

        [JsonString("display")]
        Display,

        [JsonString("input")]
        Input,

        [JsonString("poiReplication")]
        POIReplication,

        [JsonString("customerAssistance")]
        CustomerAssistance,

        [JsonString("receipt")]
        Receipt,

        [JsonString("document")]
        Document,

        [JsonString("voucher")]
        Voucher
    }
}
