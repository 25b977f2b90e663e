/*
 * Describes a token with its requested kind, value, scheme, and optional expiry and enrolment
 * status; the kind defaults to Customer.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Token
{
    internal class _vf_Token
    {
        public TokenRequestedType TokenRequestedType;
        public string TokenValue;
        public DateTime? ExpiryDateTime;
        public string TokenSchemeID;

        public EnrolmentStatus? EnrolmentStatus;
    }
}
