/*
 * Services that can be enabled: CardAcquisition 0, Payment 1 and Loyalty 2, each with a JsonString
 * string.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum ServicesEnabled
    {
        [JsonString("cardAcquisition")]
        CardAcquisition,

        [JsonString("payment")]
        Payment,

        [JsonString("loyalty")]
        Loyalty
    }
}
