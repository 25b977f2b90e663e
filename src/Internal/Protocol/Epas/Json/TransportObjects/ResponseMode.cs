/*
 * Response modes; NotRequired is first, so it is the zero value of an unset field.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum ResponseMode {
        [JsonString("notRequired")]
        NotRequired,

        [JsonString("immediate")]
        Immediate,

        [JsonString("printEnd")]
        PrintEnd
    }
}
