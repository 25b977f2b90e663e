/*
 * TIP error conditions paired with JsonString strings; all three strings also exist in
 * ErrorCondition, under other numbers.
 */
using System;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects {
    [Serializable]
    internal enum TIPErrorCondition {
        [JsonString("messageFormat")]
        MessageFormat,

        [JsonString("unavailableService")]
        UnavailableService,

        [JsonString("refusal")]
        Refusal
    }
}
