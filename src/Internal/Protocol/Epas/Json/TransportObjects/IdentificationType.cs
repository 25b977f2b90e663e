/*
 * Identification kinds; the attribute strings are camel-case ("isoTrack2", "barCode") while the
 * member names capitalise differently, such as ISOTrack2 and BarCode.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum IdentificationType
    {
        [JsonString("pan")]
        PAN,

        [JsonString("isoTrack2")]
        ISOTrack2,

        [JsonString("barCode")]
        BarCode,

        [JsonString("accountNumber")]
        AccountNumber,

        [JsonString("phoneNumber")]
        PhoneNumber
    }
}
