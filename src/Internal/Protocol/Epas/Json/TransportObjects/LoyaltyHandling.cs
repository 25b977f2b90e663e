/*
 * Loyalty handling modes; Forbidden comes first, so an unset field holds Forbidden rather than
 * Allowed.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum LoyaltyHandling
    {
        [JsonString("forbidden")]
        Forbidden,

        [JsonString("processed")]
        Processed,

        [JsonString("allowed")]
        Allowed
    }
}
