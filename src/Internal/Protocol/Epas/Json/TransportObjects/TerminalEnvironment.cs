/*
 * Terminal environments; Attended is 0, SemiAttended 1 and Unattended 2, each with a JsonString
 * string.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum TerminalEnvironment
    {
        [JsonString("attended")]
        Attended,

        [JsonString("semiAttended")]
        SemiAttended,

        [JsonString("unattended")]
        Unattended
    }
}
