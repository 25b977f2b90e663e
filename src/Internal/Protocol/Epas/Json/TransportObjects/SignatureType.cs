/*
 * Signature forms; the attribute strings "image" and "points" drop the Signature prefix that the
 * member names carry.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum SignatureType {
        [JsonString("image")]
        SignatureImage,

        [JsonString("points")]
        SignaturePoints
    }
}
