/*
 * Overall status values; OK, with attribute string "ok", is first and so is the default of an
 * unset field.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum GlobalStatus{
        [JsonString("ok")]
        OK,

        [JsonString("busy")]
        Busy,

        [JsonString("maintenance")]
        Maintenance,

        [JsonString("unreachable")]
        Unreachable
    }
}
