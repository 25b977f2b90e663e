using System;
using System.Collections.Generic;

namespace Ixdara.Vim.Api.Common.Token
{
    /// <summary>
    /// This object is communicated to the terminal, that provides information to the POI on the type of
    /// transaction being performed and how the tokenising process should be conducted.
    /// Used to retrieve a token from a card.
    /// </summary>
    public class TokenRequest
    {
        private readonly TokenType type;
        private readonly TokenRetrievalType? retrievalType;
        private readonly string schemeId;
        private readonly List<string> tokenBrandPriority;
        private readonly EnrolmentType? enrolmentType;

        /// <summary>
        /// Define what kind of token is to be returned. <see cref="TokenType"/>
        /// </summary>
        public TokenType Type => type;

        /// <summary>
        /// Used to specify the use case of transaction. <see cref="TokenRetrievalType"/>
        /// </summary>
        public TokenRetrievalType? RetrievalType => retrievalType;

        /// <summary>
        /// Account Holder ID (AHID).
        /// </summary>
        public string SchemeId => schemeId;

        /// <summary>
        /// This field is used to specify preferred token brand and contains the brand code listed below it, for example, MCP: VTS
        /// </summary>
        public List<string> TokenBrandPriority => tokenBrandPriority;

        /// <summary>
        /// Enrolment type of the card which needs to be enrolled.
        /// </summary>
        public EnrolmentType? EnrolmentType => enrolmentType;

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"TokenRequest{{type={type}, retrievalType={retrievalType}, schemeId='{schemeId}', tokenBrandPriority=[{string.Join(", ", tokenBrandPriority)}], enrolmentType={enrolmentType}}}";
        }

        private TokenRequest(Builder builder)
        {
            // Unwrap relies on ValidateParameters having confirmed type is set.
            type = builder.type.Value;
            // The builder list is readonly and never null, so the fallback is never used; the list
            // instance is shared, not copied.
            tokenBrandPriority = builder.tokenBrandPriority ?? new List<string>(0);
            retrievalType = builder.retrievalType;
            schemeId = builder.schemeId;
            enrolmentType = builder.enrolmentType;
        }

        /// <summary>
        /// TokenRequest builder class.
        /// </summary>
        public class Builder
        {
            internal TokenType? type;
            internal TokenRetrievalType? retrievalType;
            internal string schemeId;
            internal EnrolmentType? enrolmentType;
            /// <summary>
            /// Readonly and created up front, so brands can only be appended through
            /// AddTokenBrandPriority.
            /// </summary>
            internal readonly List<string> tokenBrandPriority = new List<string>();

            /// <summary>
            /// Set Token Type.
            /// </summary>
            /// <param name="val"><see cref="TokenType"/></param>
            /// <returns>Builder</returns>
            public Builder Type(TokenType val)
            {
                type = val;
                return this;
            }

            /// <summary>
            /// Set Retrieval Type.
            /// </summary>
            /// <param name="val"><see cref="TokenRetrievalType"/></param>
            /// <returns>Builder</returns>
            public Builder RetrievalType(TokenRetrievalType? val)
            {
                retrievalType = val;
                return this;
            }

            /// <summary>
            /// Set AHID-name.
            /// </summary>
            /// <param name="val">AHID along with which the transacting cardholder has already enrolled himself.</param>
            /// <returns>Builder</returns>
            public Builder SchemeId(string val)
            {
                schemeId = val;
                return this;
            }

            /// <summary>
            /// List of tokenBrands.
            /// </summary>
            /// <param name="val">token brand, for example I or M.</param>
            /// <returns>Builder</returns>
            public Builder AddTokenBrandPriority(string val)
            {
                // Nulls and duplicates are ignored, and first-added order is kept; adding "M",
                // "I", "M" leaves [M, I].
                if (val != null && !tokenBrandPriority.Contains(val))
                {
                    tokenBrandPriority.Add(val);
                }

                return this;
            }

            /// <summary>
            /// Set Enrolment Type.
            /// </summary>
            /// <param name="val"><see cref="EnrolmentType"/></param>
            /// <returns>Builder</returns>
            public Builder EnrolmentType(EnrolmentType val)
            {
                enrolmentType = val;
                return this;
            }

            /// <summary>
            /// Build TokenRequest
            /// </summary>
            /// <returns>TokenRequest</returns>
            public TokenRequest Build()
            {

                // Runs before the constructor, which unwraps type.Value.
                ValidateParameters();

                return new TokenRequest(this);
            }

            private void ValidateParameters()
            {
                // Only the type is required; retrieval type, scheme id and enrolment type may stay
                // null.
                if (!type.HasValue)
                {
                    throw new ArgumentException("token type is required.");
                }
            }

        }
    }
}
