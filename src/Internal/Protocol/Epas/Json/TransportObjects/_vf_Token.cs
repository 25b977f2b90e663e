/*
 * Token objects used in sale data and responses. A request names the requested type, optional
 * retrieval type, scheme, brand priority and enrolment. A response echoes the request with a
 * result, an optional error condition and extra text. A token carries its value, optional expiry,
 * scheme and enrolment status.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    internal class _vf_Token {
        public TokenRequestedType TokenRequestedType;
        public string TokenValue;
        /// <summary>
        /// Nullable, so a token without an expiry omits the field instead of writing
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? ExpiryDateTime;
        public string TokenSchemeID;
        public EnrolmentStatus? EnrolmentStatus;
    }

    internal class _vf_TokenRequest {
        public TokenRequestedType TokenRequestedType;
        public TokenRetrievalType? TokenRetrievalType;
        public string TokenSchemeID;
        public string[] TokenBrandPriority;
        public Enrolment? Enrolment;
    }

    internal class _vf_TokenResponse {
        public _vf_TokenRequest _vf_TokenRequest;
        public TokenResult TokenResult;
        public TokenErrorCondition? TokenErrorCondition;
        public string TokenAdditionalResponse;
    }
}
