/*
 * Describes a failed card information request. It records the ecr, terminal and service
 * identifiers, the failure error type, an optional reason text and two transaction ids, one for
 * the ecr side and one for the terminal side. The nested internal Builder collects these through
 * chained setters, and Build passes it to the private constructor, which copies each value into a
 * readonly field. No field is validated, so either transaction id, or any identifier, may be null
 * in a built result.
 */
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results
{
    public class CardInfoFailureResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly string serviceId;
        private readonly FailureErrorType error;
        private readonly string additionalReason;
        /// <summary>
        /// Two distinct transaction ids, one kept for the ecr and one for the terminal. They are
        /// stored independently and are never compared or derived from each other here.
        /// </summary>
        private readonly TransactionId ecrTransactionId;
        private readonly TransactionId terminalTransactionId;

        public string EcrId
        {
            get { return ecrId; }
        }

        public string TerminalId
        {
            get { return terminalId; }
        }

        public string ServiceId
        {
            get { return serviceId; }
        }

        public FailureErrorType Error
        {
            get { return error; }
        }

        public string AdditionalReason
        {
            get { return additionalReason; }
        }

        public TransactionId EcrTransactionId
        {
            get { return ecrTransactionId; }
        }
        
        public TransactionId TerminalTransactionId
        {
            get { return terminalTransactionId; }
        }
        
        /// <summary>
        /// Emits all seven fields. The three ids and the reason are quoted, while the error and
        /// both transaction ids use their own ToString, and null values become empty text.
        /// </summary>
        public override string ToString()
        {
            return "CardInfoFailureResult{" +
                   "ecrId='" + ecrId + '\'' +
                   ", terminalId='" + terminalId + '\'' +
                   ", serviceId='" + serviceId + '\'' +
                   ", error=" + error +
                   ", additionalReason='" + additionalReason + '\'' +
                   ", ecrTransactionId=" + ecrTransactionId +
                   ", terminalTransactionId=" + terminalTransactionId +
                   '}';
        }

        private CardInfoFailureResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            serviceId = builder.serviceId;
            error = builder.error;
            additionalReason = builder.additionalReason;
            ecrTransactionId = builder.ecrTransactionId;
            terminalTransactionId = builder.terminalTransactionId;
        }
        
        /// <summary>
        /// Values are held in fields that the result's constructor reads directly, so each setter
        /// only assigns and returns this for chaining.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal string serviceId;
            internal FailureErrorType error;
            internal string additionalReason;
            internal TransactionId ecrTransactionId;
            internal TransactionId terminalTransactionId;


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
            public Builder ServiceId(string val)
            {
                serviceId = val;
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
            public Builder EcrTransactionId(TransactionId val)
            {
                ecrTransactionId = val;
                return this;
            }
            public Builder TerminalTransactionId(TransactionId val)
            {
                terminalTransactionId = val;
                return this;
            }

            /// <summary>
            /// Creates a new result on each call, taking a snapshot of the current builder fields.
            /// </summary>
            public CardInfoFailureResult Build()
            {
                return new CardInfoFailureResult(this);
            }
        }   
    }
}
