/*
 * Immutable record of a failed transaction-status query, holding the ECR id, terminal id, error
 * and an optional reason. It is created only inside the assembly through the internal Builder.
 * Build passes the builder straight to the private constructor without any checks, so every field
 * may be null or default.
 */
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results
{
    public class TransactionStatusFailureResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        /// <summary>
        /// Non-nullable and never checked, so a builder whose Error setter was not called yields
        /// the enum's default value here.
        /// </summary>
        private readonly FailureErrorType error;
        private readonly string additionalReason;

        public string EcrId { get { return ecrId; } }
        public string TerminalId { get { return terminalId; } }
        public FailureErrorType Error { get { return error; } }
        public string AdditionalReason { get { return additionalReason; } }

        private TransactionStatusFailureResult(Builder builder)
        {
            ecrId = builder.ecrId;
            error = builder.error;
            additionalReason = builder.additionalReason;
            terminalId = builder.terminalId;
        }

        /// <summary>
        /// Internal, so code outside the assembly can read these results but cannot build them.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal FailureErrorType error;
            internal string additionalReason;

            public Builder()
            {
            }

            public Builder EcrId(string val) 
            { 
                ecrId = val; 
                return this;
            }

            public Builder TerminalId(string val) 
            { 
                terminalId = val; 
                return this;
            }

            public Builder Error(FailureErrorType val) 
            { 
                error = val; 
                return this;
            }

            public Builder AdditionalReason(string val) 
            { 
                additionalReason = val; 
                return this;
            }

            /// <summary>
            /// Accepts an entirely empty builder; ToString then prints ecrId='' and similar empty
            /// values rather than throwing.
            /// </summary>
            public TransactionStatusFailureResult Build() {
                return new TransactionStatusFailureResult(this);
            }
        }

        public override string ToString()
        {
            return "TransactionStatusFailureResult{" +
                    "ecrId='" + ecrId + '\'' +
                    ", terminalId='" + terminalId + '\'' +
                    ", error=" + error +
                    ", additionalReason='" + additionalReason + '\'' +
                    '}';
        }
    }
}
