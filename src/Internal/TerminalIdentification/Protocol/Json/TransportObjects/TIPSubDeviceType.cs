/*
 * Sub-device kinds, Hardware 0 and Logical 1, paired with JsonString strings.
 */
using System;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects {
    [Serializable]
    internal enum TIPSubDeviceType {
        [JsonString("hardware")]
        Hardware,

        [JsonString("logical")]
        Logical
    }
}
