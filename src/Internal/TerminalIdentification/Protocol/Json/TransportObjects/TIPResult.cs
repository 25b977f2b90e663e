/*
 * Success 0 or Failure 1, with the same strings and numbers as TokenResult.
 */
using System;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects {
    [Serializable]
    internal enum TIPResult {
        [JsonString("success")]
        Success,

        [JsonString("failure")]
        Failure
    }
}
