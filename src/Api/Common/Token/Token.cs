using System;

namespace Ixdara.Vim.Api.Common.Token
{
    /// <summary>
    /// This object related with <see cref="TokenResponse"/> and used to provide tokenized information.
    /// </summary>
    public class Token
    {
        private readonly TokenType type;
        private readonly string value;
        private readonly DateTime? expiry;
        private readonly string schemeId;
        private readonly EnrolmentStatusType? enrolmentStatus;

        /// <summary>
        /// Type of token returned. <see cref="TokenType"/>
        /// </summary>
        public TokenType Type => type;

        /// <summary>
        /// Value of the token.
        /// </summary>
        public string Value => value;

        /// <summary>
        /// Date and time at which token expires.
        /// </summary>
        public DateTime? Expiry => expiry;

        /// <summary>
        /// Account Holder ID (AHID).
        /// </summary>
        public string SchemeId => schemeId;

        /// <summary>
        /// Enrolment status of the card.
        /// </summary>
        public EnrolmentStatusType? EnrolmentStatus => enrolmentStatus;


        /// <inheritdoc/>
        public override string ToString()
        {
            // Value and schemeId print in full in the text form.
            return $"Token{{type={type}, value='{value}', expiry={expiry}, schemeId='{schemeId}', enrolmentStatus={enrolmentStatus}}}";
        }

        private Token(Builder builder)
        {
            // Safe to unwrap because ValidateParameters has already rejected a missing type.
            type = builder.type.Value;
            value = builder.value;
            expiry = builder.expiry;
            schemeId = builder.schemeId;
            enrolmentStatus = builder.enrolmentStatus;
        }

        /// <summary>
        /// TOken builder class.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// Nullable so that a type never set can be told apart from the enum default.
            /// </summary>
            internal TokenType? type;
            internal string value;
            internal DateTime? expiry;
            internal string schemeId;
            internal EnrolmentStatusType? enrolmentStatus;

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
            /// Set Token Value.
            /// </summary>
            /// <param name="val">Value of token.</param>
            /// <returns>Builder</returns>
            public Builder Value(string val)
            {
                value = val;
                return this;
            }

            /// <summary>
            /// Set Expiry.
            /// </summary>
            /// <param name="val">Token expiry date.</param>
            /// <returns>Builder</returns>
            public Builder Expiry(DateTime? val)
            {
                expiry = val;
                return this;
            }

            /// <summary>
            /// Set AHID Name.
            /// </summary>
            /// <param name="val">AHID along with which the transacting cardholder has enrolled his card.</param>
            /// <returns>Builder</returns>
            public Builder SchemeId(string val)
            {
                schemeId = val;
                return this;
            }

            /// <summary>
            /// Set Enrolment Status.
            /// </summary>
            /// <param name="val"><see cref="EnrolmentStatusType"/></param>
            /// <returns>Builder</returns>
            public Builder EnrolmentStatus(EnrolmentStatusType? val)
            {
                enrolmentStatus = val;
                return this;
            }

            /// <summary>
            /// Build Token
            /// </summary>
            /// <returns>Token</returns>
            public Token Build()
            {

                // Must run before the constructor, which unwraps type.Value and would otherwise
                // throw InvalidOperationException.
                ValidateParameters();

                return new Token(this);
            }

            private void ValidateParameters()
            {
                if (!type.HasValue)
                {
                    throw new ArgumentException("Token type is required.");
                }
                // Only null is rejected; an empty token value is allowed.
                if (value == null)
                {
                    throw new ArgumentException("Token value is required.");
                }
            }

        }
    }
}
