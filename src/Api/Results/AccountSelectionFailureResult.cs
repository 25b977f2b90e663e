/*
 * Describes a failed account selection as an immutable record of the ecr and terminal identifiers,
 * the failure error type and an optional free-text reason. Values are set on the nested internal
 * Builder through chained calls. The private constructor copies them into readonly fields when
 * Build is called, with no validation, so unset strings stay null.
 */
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results
{
    public class AccountSelectionFailureResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly FailureErrorType error;
        private readonly string additionalReason;

        public string EcrId
        {
            get { return ecrId; }
        }

        public string TerminalId
        {
            get { return terminalId; }
        }

        public FailureErrorType Error
        {
            get { return error; }
        }

        public string AdditionalReason
        {
            get { return additionalReason; }
        }

        /// <summary>
        /// String fields are quoted, so a null one shows as two adjacent quotes, for example
        /// ecrId='' when no ecr id was set.
        /// </summary>
        public override string ToString()
        {
            return "AccountSelectionFailureResult{" +
                   "ecrId='" + ecrId + '\'' +
                   ", terminalId='" + terminalId + '\'' +
                   ", error=" + error +
                   ", additionalReason='" + additionalReason + '\'' +
                   '}';
        }

        private AccountSelectionFailureResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            error = builder.error;
            additionalReason = builder.additionalReason;
        }
        /// <summary>
        /// Each setter overwrites the previous value and returns this builder, so calls can be
        /// chained in any order before Build.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal FailureErrorType error;
            internal string additionalReason;
            public Builder() { }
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

            public AccountSelectionFailureResult Build()
            {
                return new AccountSelectionFailureResult(this);
            }
        }
    }
}
