/*
 * Token retrieval modes; CreateIfNotExisting is first, so it is the zero value.
 */
using System;


namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum TokenRetrievalType {
        [JsonString("createIfNotExisting")]
        CreateIfNotExisting,

        [JsonString("retrieveOnly")]
        RetrieveOnly
    }
}
