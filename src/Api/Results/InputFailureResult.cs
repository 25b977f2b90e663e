/*
 * Describes a failed input request as an immutable record of the ecr and terminal identifiers, the
 * failure error type, optional reason text and the input type involved. The nested internal
 * Builder takes these through chained setters. Build passes the builder to the private
 * constructor, which copies each value into a readonly field without validation.
 */
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results
{
    public class InputFailureResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly FailureErrorType error;
        private readonly string additionalReason;
        private readonly InputType inputType;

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

        public InputType InputType
        {
            get { return inputType; }
        }

        /// <summary>
        /// String fields appear in quotes, and error and inputType use their own ToString; a null
        /// string field renders as empty quotes.
        /// </summary>
        public override string ToString()
        {
            return "InputFailureResult{" +
                   "ecrId='" + ecrId + '\'' +
                   ", terminalId='" + terminalId + '\'' +
                   ", error=" + error +
                   ", additionalReason='" + additionalReason + '\'' +
                   ", inputType=" + inputType +
                   '}';
        }

        private InputFailureResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            error = builder.error;
            additionalReason = builder.additionalReason;
            inputType = builder.inputType;
        }
        /// <summary>
        /// Setters may be called in any order and repeatedly, with the last value winning; fields
        /// not set keep their type's default when Build is called.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal FailureErrorType error;
            internal string additionalReason;
            internal InputType inputType;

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


            public Builder InputType(InputType val)
            {
                inputType = val;
                return this;
            }

            /// <summary>
            /// Each call returns a fresh result, so one builder can produce several results.
            /// </summary>
            public InputFailureResult Build()
            {
                return new InputFailureResult(this);
            }
        }
    }
}
