/*
 * Echoes a token request with its result; TokenResult reads as Success if never set, so a failure
 * must be assigned.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Token
{
    internal class _vf_TokenResponse
    {
        public _vf_TokenRequest _vf_TokenRequest;
        public TokenResult TokenResult;
        public TokenErrorCondition? TokenErrorCondition;
        public string TokenAdditionalResponse;
    }

}
