/*
 * Output formats paired with JsonString strings; MessageRef is the zero value, and BarCode's
 * attribute string is the all-lower-case "barcode".
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum OutputFormat
    {
        [JsonString("messageRef")]
        MessageRef,

        [JsonString("text")]
        Text,

        [JsonString("xhtml")]
        XHTML,

        [JsonString("barcode")]
        BarCode,

        [JsonString("signature")]
        Signature,

        [JsonString("imageRef")]
        ImageRef
    }
}
