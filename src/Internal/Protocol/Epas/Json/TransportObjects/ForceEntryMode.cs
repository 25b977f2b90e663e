/*
 * Entry modes that may be forced, each paired with a JsonString string. The list mirrors EntryMode
 * except for the last member, CheckReader ("checkReader"), which takes the place of EntryMode's
 * Mobile at value 10.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum ForceEntryMode	{
        [JsonString("rfid")]
        RFID,

        [JsonString("keyed")]
        Keyed,

        [JsonString("manual")]
        Manual,

        [JsonString("file")]
        File,

        [JsonString("scanned")]
        Scanned,

        [JsonString("magstripe")]
        MagStripe,

        [JsonString("icc")]
        ICC,

        [JsonString("synchronous-icc")]
        SynchronousICC,

        [JsonString("tapped")]
        Tapped,

        [JsonString("contactless")]
        Contactless,

        [JsonString("checkReader")]
        CheckReader
    }
}
