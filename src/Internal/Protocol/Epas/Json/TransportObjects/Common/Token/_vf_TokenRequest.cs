/*
 * Asks for a token of a given kind, optionally with a retrieval policy, scheme, brand priority
 * order and enrolment.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Token
{
    internal class _vf_TokenRequest
    {
        public TokenRequestedType TokenRequestedType;
        /// <summary>
        /// Null leaves the retrieval choice unstated rather than meaning AlwaysNew, the enum's
        /// first member.
        /// </summary>
        public TokenRetrievalType? TokenRetrievalType;
        public string TokenSchemeID;
        public string[] TokenBrandPriority;

        public Enrolment? Enrolment;
    }
}
