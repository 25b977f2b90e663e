/*
 * Barcode symbologies; unlike most enums here, each attribute string matches its member name
 * exactly, including case, such as "EAN13" and "QRCode".
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum BarcodeType
    {
        [JsonString("EAN8")]
        EAN8,

        [JsonString("EAN13")]
        EAN13,

        [JsonString("UPCA")]
        UPCA,

        [JsonString("UPCE")]
        UPCE,

        [JsonString("Code25")]
        Code25,

        [JsonString("Code128")]
        Code128,

        [JsonString("PDF417")]
        PDF417,

        [JsonString("QRCode")]
        QRCode,

        [JsonString("Aztec")]
        Aztec
    }
}
