/*
 * Stored-value transaction kinds paired with JsonString strings, Reserve 0 through Duplicate 5 in
 * declaration order; Reserve is therefore what an unset field holds.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum StoredValueTransactionType {
        [JsonString("reserve")]
        Reserve,

        [JsonString("activate")]
        Activate,

        [JsonString("load")]
        Load,

        [JsonString("unload")]
        Unload,

        [JsonString("reverse")]
        Reverse,

        [JsonString("duplicate")]
        Duplicate

    }
}
