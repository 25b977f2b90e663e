/*
 * Holds the single credentials type known here: a plaintext user and password.
 */
using System.Runtime.Serialization;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Credentials
{
    internal enum CredentialsType
    {
        [EnumMember(Value = "PlaintextUserPass")]
        PlaintextUserPass
    }
}
