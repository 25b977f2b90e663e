/*
 * Whether enrolment is allowed or forbidden; Allowed is the zero value.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum Enrolment
    {
        [JsonString("allowed")]
        Allowed,

        [JsonString("forbidden")]
        Forbidden
    }
}
