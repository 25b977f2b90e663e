using System;

namespace Ixdara.Vim.Api.Common.Token
{
    /// <summary>
    /// This object is received from the terminal and provides information about how the tokenising process was conducted.
    /// It provides tokenised card data or account data.
    /// </summary>
    public class TokenResponse
    {
        private readonly TokenRequest tokenRequest;
        private readonly TokenResultType result;
        private readonly Token token;
        private readonly TokenFailureErrorType? error;
        private readonly string additionalReason;

        /// <summary>
        /// Original token request <see cref="TokenRequest"/>
        /// </summary>
        public TokenRequest TokenRequest => tokenRequest;

        /// <summary>
        /// Type of error, that occurred while updating or enrolling the information.
        /// </summary>
        public TokenResultType Result => result;

        /// <summary>
        /// Token Information <see cref="Token"/>
        /// </summary>
        public Token Token => token;

        /// <summary>
        /// Reason for failure, if any. <see cref="TokenFailureErrorType"/>
        /// </summary>
        public TokenFailureErrorType? Error => error;

        /// <summary>
        /// Additional reason
        /// </summary>
        public string AdditionalReason => additionalReason;


        /// <inheritdoc/>
        public override string ToString()
        {
            // Token is printed only on Success; error and additionalReason are printed only on
            // Failure, so other fields set for the other outcome do not appear.
            return $"TokenResponse{{tokenRequest={tokenRequest}, result={result}{(result == TokenResultType.Success ? ", token=" + token : "")}{(result == TokenResultType.Failure ? ", error=" + error : "")}{(result == TokenResultType.Failure ? ", additionalReason='" + additionalReason + "'" : "")}}}";
        }

        private TokenResponse(Builder builder)
        {
            tokenRequest = builder.tokenRequest;
            result = builder.result;
            token = builder.token;
            error = builder.error;
            additionalReason = builder.additionalReason;
        }

        /// <summary>
        /// TokenResponse builder class.
        /// </summary>
        public class Builder
        {
            internal TokenRequest tokenRequest;
            /// <summary>
            /// Not nullable; if TokenResult is never called the result is the enum default.
            /// </summary>
            internal TokenResultType result;
            internal Token token;
            internal TokenFailureErrorType? error;
            internal string additionalReason;

            /// <summary>
            /// Set TokenRequest.
            /// </summary>
            /// <param name="val"><see cref="TokenRequest"/></param>
            /// <returns>Builder</returns>
            public Builder TokenRequest(TokenRequest val)
            {
                tokenRequest = val;
                return this;
            }

            /// <summary>
            /// Set TokenResult.
            /// </summary>
            /// <param name="val"><see cref="TokenResultType"/></param>
            /// <returns>Builder</returns>
            public Builder TokenResult(TokenResultType val)
            {
                result = val;
                return this;
            }

            /// <summary>
            /// Set Token.
            /// </summary>
            /// <param name="val"><see cref="Token"/></param>
            /// <returns>Builder</returns>
            public Builder Token(Token val)
            {
                token = val;
                return this;
            }

            /// <summary>
            /// Set Token error
            /// </summary>
            /// <param name="val"><see cref="TokenFailureErrorType"/></param>
            /// <returns>Builder</returns>
            public Builder TokenError(TokenFailureErrorType? val)
            {
                error = val;
                return this;
            }

            /// <summary>
            /// Set Additional reason.
            /// </summary>
            /// <param name="val">Additional reason.</param>
            /// <returns>Builder</returns>
            public Builder TokenAdditionalReason(string val)
            {
                additionalReason = val;
                return this;
            }

            /// <summary>
            /// Build TokenResponse
            /// </summary>
            /// <returns>TokenResponse</returns>
            public TokenResponse Build()
            {

                ValidateParameters();

                return new TokenResponse(this);
            }

            private void ValidateParameters()
            {
                // Checked first, so a missing request is reported even when the result is also
                // invalid.
                if (tokenRequest == null)
                {
                    throw new ArgumentException("Token request is required.");
                }
                // A failure must carry an error type; a success need not carry a token, since
                // token is not checked.
                if (result == TokenResultType.Failure && !error.HasValue)
                {
                    throw new ArgumentException("Token error condition is required when tokenResult=Failure.");
                }
            }

        }
    }
}
