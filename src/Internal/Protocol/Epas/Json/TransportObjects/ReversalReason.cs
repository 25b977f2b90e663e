/*
 * Reversal reasons paired with JsonString strings; the last member is spelled Unable2Compl in both
 * its name and its attribute, apart from case.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum ReversalReason {
        [JsonString("custCancel")]
        CustCancel,

        [JsonString("merchantCancel")]
        MerchantCancel,

        [JsonString("malfunction")]
        Malfunction,

        [JsonString("unable2Compl")]
        Unable2Compl
    }
}
