/*
 * Personal 0 or Company 1; within this namespace the name shadows System.TypeCode despite the
 * using System directive.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum TypeCode
    {
        [JsonString("personal")]
        Personal,

        [JsonString("company")]
        Company
    }
}
