/*
 * Identification support kinds paired with JsonString strings; NoCard is 0, so a
 * default-initialised value holds NoCard.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum IdentificationSupport {
        [JsonString("noCard")]
        NoCard,

        [JsonString("loyaltyCard")]
        LoyaltyCard,

        [JsonString("hybridCard")]
        HybridCard,

        [JsonString("linkedCard")]
        LinkedCard
    }
}
