/*
 * Token error conditions paired with JsonString strings, NotFound 0 to RetrievalFailed 5;
 * RetrievalFailed is the only one without a member of the same string in ErrorCondition.
 */
using System;



namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum TokenErrorCondition {
        [JsonString("notFound")]
        NotFound,

        [JsonString("unreachableHost")]
        UnreachableHost,

        [JsonString("refusal")]
        Refusal,

        [JsonString("notAllowed")]
        NotAllowed,

        [JsonString("messageFormat")]
        MessageFormat,

        [JsonString("retrievalFailed")]
        RetrievalFailed
    }
}
