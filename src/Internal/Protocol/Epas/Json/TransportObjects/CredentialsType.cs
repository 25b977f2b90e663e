/*
 * A single credential kind; the member name PlaintextUserPass carries the attribute string
 * "plaintextPassword".
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum CredentialsType
    {
        [JsonString("plaintextPassword")]
        PlaintextUserPass
    }
}
