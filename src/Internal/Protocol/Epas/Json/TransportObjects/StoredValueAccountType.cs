/*
 * Stored-value account kinds: GiftCard 0, PhoneCard 1 and Other 2, with JsonString strings.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum StoredValueAccountType
    {
        [JsonString("giftCard")]
        GiftCard,

        [JsonString("phoneCard")]
        PhoneCard,

        [JsonString("other")]
        Other
    }
}
