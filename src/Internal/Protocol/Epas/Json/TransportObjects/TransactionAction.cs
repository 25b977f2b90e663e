/*
 * Two actions, StartTransaction 0 and AbortTransaction 1, with JsonString strings.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum TransactionAction {
        [JsonString("startTransaction")]
        StartTransaction,

        [JsonString("abortTransaction")]
        AbortTransaction
    }
}
