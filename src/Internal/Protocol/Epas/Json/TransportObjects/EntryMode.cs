/*
 * Entry modes, each paired with a JsonString string. ForceEntryMode repeats the first ten members
 * with the same numbers, but Mobile is 10 here while CheckReader is 10 there, so a cast between
 * the two types maps "mobile" onto "checkReader".
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum EntryMode
    {   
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

        [JsonString("mobile")]
        Mobile
    }
}
