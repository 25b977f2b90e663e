/*
 * Immutable answer to a transaction-status query, carrying the ECR, terminal and service ids, an
 * optional status type, and a success result, a failure result or neither. It is built only within
 * the assembly through the internal Builder, whose Build performs no checks and copies each field
 * in the private constructor. IsTransactionSuccess derives success only from whether a success
 * result is present.
 */
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results
{
    public class TransactionStatusResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly string serviceId;
		/// <summary>
		/// Nullable; the builder accepts null, and ToString prints nothing after the equals sign
		/// when it is unset.
		/// </summary>
		private readonly TransactionStatusType? transactionStatusType;
		private readonly TransactionResult transactionResult;
		private readonly TransactionFailureResult transactionFailureResult;

        public string EcrId { get { return ecrId; } }
        public string TerminalId { get { return terminalId; } }
        public string ServiceId { get { return serviceId; } }
        public TransactionStatusType? TransactionStatusType { get { return transactionStatusType; } }
        public TransactionResult TransactionResult { get { return transactionResult; } }
        public TransactionFailureResult TransactionFailureResult { get { return transactionFailureResult; } }

        /// <summary>
        /// Only the success result is consulted. A status holding both results still reports true,
        /// and one holding neither reports false, the same as one holding only a failure.
        /// </summary>
        public bool IsTransactionSuccess 
        {
            get { return transactionResult != null; }
        }

        public override string ToString()
        {
            // Nested results print through their own ToString overrides, so a successful status
            // includes the full TransactionResult text; an unset nested result prints as nothing.
            return "TransactionStatusResult{" +
                    "ecrId='" + ecrId + '\'' +
                    ", terminalId='" + terminalId + '\'' +
                    ", serviceId='" + serviceId + '\'' +
                    ", transactionStatusType=" + transactionStatusType +
                    ", transactionResult=" + transactionResult +
                    ", transactionFailureResult=" + transactionFailureResult +
                    '}';
        }

        private TransactionStatusResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            serviceId = builder.serviceId;
            transactionStatusType = builder.transactionStatusType;
            transactionResult = builder.transactionResult;
            transactionFailureResult = builder.transactionFailureResult;
        }

        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal string serviceId;
            internal TransactionStatusType? transactionStatusType;
            internal TransactionResult transactionResult;
            internal TransactionFailureResult transactionFailureResult;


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

            public Builder ServiceId(string val) 
            { 
                serviceId = val; 
                return this;
            }

            public Builder TransactionStatusType(TransactionStatusType? val) 
            { 
                transactionStatusType = val; 
                return this;
            }

            public Builder TransactionResult(TransactionResult val) 
            { 
                transactionResult = val;
                return this;
            }

            /// <summary>
            /// Named TransactionFailure rather than after the field, but it sets
            /// transactionFailureResult.
            /// </summary>
            public Builder TransactionFailure(TransactionFailureResult val) 
            { 
                transactionFailureResult = val; 
                return this;
            }

            /// <summary>
            /// No validation, so any combination of results, including none, can be built.
            /// </summary>
            public TransactionStatusResult Build() {
                return new TransactionStatusResult(this);
            }
        }
    }
}
