/*
 * Pairs a CredentialsType with plaintext user credentials; an unassigned CredentialsType reads as
 * LO0, its first member.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Credentials
{
    internal class _vf_Credentials
    {
        public CredentialsType CredentialsType;
        public PlaintextUserPass PlaintextUserPass;
    }
}
