/*
 * Two token request kinds, Transaction 0 and Customer 1, each with a JsonString string.
 */
using System;


namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum TokenRequestedType {
        [JsonString("transaction")]
        Transaction,

        [JsonString("customer")]
        Customer,
    }
}
