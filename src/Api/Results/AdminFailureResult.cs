/*
 * Captures a failed administrative request as an immutable record of the ecr and terminal
 * identifiers, the failure error type, an optional reason text and the service identification the
 * request concerned. Fields are filled on the nested internal Builder through chained setters.
 * Build invokes the private constructor, which copies them into readonly fields. Build does no
 * validation, so unset references remain null and the other fields keep their type's default
 * value.
 */
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results
{
    public class AdminFailureResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly FailureErrorType error;
        private readonly string additionalReason;
        private readonly ServiceIdentificationType serviceIdentification;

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

        public ServiceIdentificationType ServiceIdentification
        {
            get { return serviceIdentification; }
        }

        /// <summary>
        /// Quotes the string fields but prints error and serviceIdentification through their own
        /// ToString. An unset reference field appears as an empty value after the equals sign.
        /// </summary>
        public override string ToString()
        {
            return "AdminFailureResult{" +
                   "ecrId='" + ecrId + '\'' +
                   ", terminalId='" + terminalId + '\'' +
                   ", error=" + error +
                   ", additionalReason='" + additionalReason + '\'' +
                   ", serviceIdentification=" + serviceIdentification +
                   '}';
        }

        private AdminFailureResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            error = builder.error;
            additionalReason = builder.additionalReason;
            serviceIdentification = builder.serviceIdentification;
        }
        /// <summary>
        /// Build can be called more than once, and each call returns a separate result reflecting
        /// the builder's current values.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal FailureErrorType error;
            internal string additionalReason;
            internal ServiceIdentificationType serviceIdentification;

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
            public Builder ServiceIdentification(ServiceIdentificationType val)
            {
                serviceIdentification = val;
                return this;
            }

            public AdminFailureResult Build()
            {
                return new AdminFailureResult(this);
            }
        }
    }
}
