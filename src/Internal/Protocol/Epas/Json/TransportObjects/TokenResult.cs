/*
 * Token outcome, Success 0 or Failure 1, with JsonString strings.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum TokenResult {
        [JsonString("success")]
        Success,

        [JsonString("failure")]
        Failure
    }
}
