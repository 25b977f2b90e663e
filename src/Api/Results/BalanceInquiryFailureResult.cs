/*
 * Records a failed balance inquiry as an immutable set of ecr identifier, terminal identifier,
 * failure error type and optional reason text. The nested internal Builder accepts these through
 * chained setters. Build hands the builder to the private constructor, which copies the values
 * into readonly fields without checks, so missing values stay null or default.
 */
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results
{
    public class BalanceInquiryFailureResult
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
        /// Quotes ecrId, terminalId and additionalReason, so a null reason renders as
        /// additionalReason='' rather than throwing.
        /// </summary>
        public override string ToString()
        {
            return "BalanceInquiryFailureResult{" +
                   "ecrId='" + ecrId + '\'' +
                   ", terminalId='" + terminalId + '\'' +
                   ", error=" + error +
                   ", additionalReason='" + additionalReason + '\'' +
                   '}';
        }

        private BalanceInquiryFailureResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            error = builder.error;
            additionalReason = builder.additionalReason;
        }
        /// <summary>
        /// Reusable: later setter calls do not affect results already built, because the
        /// constructor copied the field values.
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

            public BalanceInquiryFailureResult Build()
            {
                return new BalanceInquiryFailureResult(this);
            }
        }
    }
}
