/*
 * Loyalty units, Point 0 and Monetary 1, with JsonString strings.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum LoyaltyUnit
    {
        [JsonString("point")]
        Point,

        [JsonString("monetary")]
        Monetary
    }
}
