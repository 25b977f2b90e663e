/*
 * Immutable record of a failed transaction, assembled through the nested Builder. Callers chain
 * setters that only store values in the builder's internal fields, then call Build. Build checks
 * the required identifiers and the error before handing the builder to the private constructor.
 * The constructor copies every field, unwraps the nullable error and replaces any unset list with
 * an empty one, so the getters and ToString never see a null list. The outer class exposes
 * read-only properties and a ToString that prints every field.
 */
using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.PaymentInstrumentData;
using Ixdara.Vim.Api.Common.Receipt;
using Ixdara.Vim.Api.Common.Token;

namespace Ixdara.Vim.Api.Results
{
    public class TransactionFailureResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly string serviceId;
        /// <summary>
        /// Non-nullable here even though the builder holds a nullable value, because Build makes
        /// sure a value exists before it is copied.
        /// </summary>
        private readonly FailureErrorType error;
        private readonly string additionalReason;
        private readonly TransactionType transactionType;
        private readonly TransactionId ecrTransactionId;
        private readonly TransactionId terminalTransactionId;
        private readonly TransactionId acquirerTransactionId;
        private readonly TransactionId originalAcquirerTransactionId;
        /// <summary>
        /// Defaults to false when the builder's Online setter is never called.
        /// </summary>
        private readonly bool online;
        private readonly PaymentInstrumentData paymentInstrumentData;
        /// <summary>
        /// Never null after construction. It holds the same list instance passed to the builder, so
        /// items added to that list later still appear through Receipts.
        /// </summary>
        private readonly List<Receipt> receipts;
        private readonly List<Token> tokens;
        private readonly List<TokenResponse> tokenResponses;

        public string EcrId { get { return ecrId; } }
        public string TerminalId { get { return terminalId; } }
        public string ServiceId { get { return serviceId; } }
        public FailureErrorType Error { get { return error; } }
        public string AdditionalReason { get { return additionalReason; } }
        public TransactionType TransactionType { get { return transactionType; } }
        public TransactionId EcrTransactionId { get { return ecrTransactionId; } }
        public TransactionId TerminalTransactionId { get { return terminalTransactionId; } }
        public TransactionId AcquirerTransactionId { get { return acquirerTransactionId; } }
        public TransactionId OriginalAcquirerTransactionId { get { return originalAcquirerTransactionId; } }
        public bool Online { get { return online; } }
        public PaymentInstrumentData PaymentInstrumentData { get { return paymentInstrumentData; } }
        public List<Receipt> Receipts { get { return receipts; } }
        public List<Token> Tokens { get { return tokens; } }
        public List<TokenResponse> TokenResponses { get { return tokenResponses; } }

        /// <summary>
        /// Private, so the only way to create an instance is Builder.Build. The nested class may
        /// call it because nested types can reach private members of their containing type.
        /// </summary>
        private TransactionFailureResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            serviceId = builder.serviceId;
            // Value would throw InvalidOperationException on an unset error, but Build always runs
            // ValidateError first, so by this point the value is present.
            error = builder.error.Value;
            additionalReason = builder.additionalReason;
            transactionType = builder.transactionType;
            ecrTransactionId = builder.ecrTransactionId;
            terminalTransactionId = builder.terminalTransactionId;
            acquirerTransactionId = builder.acquirerTransactionId;
            originalAcquirerTransactionId = builder.originalAcquirerTransactionId;
            online = builder.online;
            paymentInstrumentData = builder.paymentInstrumentData;
            // An empty list with capacity zero replaces an unset collection. For example, building
            // without calling Receipts yields Receipts.Count == 0 rather than null.
            receipts = builder.receipts ?? new List<Receipt>(0);
            tokens = builder.tokens ?? new List<Token>(0);
            tokenResponses = builder.tokenResponses ?? new List<TokenResponse>(0);
        }

        /// <summary>
        /// Every setter only stores its argument and returns the same builder. Calls can be chained
        /// in any order, and a later call to the same setter overwrites the earlier value. Nothing
        /// is checked until Build.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// Nullable so Build can tell "never set" apart from an enum member whose numeric value
            /// is zero.
            /// </summary>
            internal FailureErrorType? error;
            internal string additionalReason;
            /// <summary>
            /// Not validated, so if it is never set it keeps the enum's default value.
            /// </summary>
            internal TransactionType transactionType;
            internal TransactionId ecrTransactionId;
            internal TransactionId terminalTransactionId;
            internal TransactionId acquirerTransactionId;
            internal TransactionId originalAcquirerTransactionId;
            /// <summary>
            /// Fields are internal so the outer constructor can read them directly; other code in
            /// the same assembly can also see them.
            /// </summary>
            internal string terminalId;
            internal string ecrId;
            internal string serviceId;
            internal bool online;
            internal PaymentInstrumentData paymentInstrumentData;
            internal List<Receipt> receipts;
            internal List<Token> tokens;
            internal List<TokenResponse> tokenResponses;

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

            public Builder TransactionType(TransactionType val)
            {
                transactionType = val;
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

            public Builder AcquirerTransactionId(TransactionId val)
            {
                acquirerTransactionId = val;
                return this;
            }

            public Builder OriginalAcquirerTransactionId(TransactionId val)
            {
                originalAcquirerTransactionId = val;
                return this;
            }

            public Builder Online(bool val)
            {
                online = val;
                return this;
            }

            public Builder PaymentInstrumentData(PaymentInstrumentData val)
            {
                paymentInstrumentData = val;
                return this;
            }

            public Builder Receipts(List<Receipt> val)
            {
                receipts = val;
                return this;
            }

            public Builder Tokens(List<Token> val)
            {
                tokens = val;
                return this;
            }

            public Builder TokenResponses(List<TokenResponse> val)
            {
                tokenResponses = val;
                return this;
            }

            /// <summary>
            /// Checks run in a fixed order and the first failure throws. A builder missing both
            /// EcrId and TerminalId therefore reports only the EcrId message. The builder is not
            /// reset, so calling Build again returns another result that shares the same list
            /// instances.
            /// </summary>
            public TransactionFailureResult Build()
            {
                ValidateEcrId();
                ValidateServiceId();
                ValidateTerminalId();
                ValidateError();

                return new TransactionFailureResult(this);
            }

            private void ValidateEcrId()
            {
                // Null, empty and whitespace-only values are all rejected; the same rule applies
                // to ServiceId and TerminalId below.
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }

            private void ValidateServiceId()
            {
                if (string.IsNullOrWhiteSpace(serviceId))
                {
                    throw new System.ArgumentException("ServiceId is required.");
                }
            }

            private void ValidateTerminalId()
            {
                if (string.IsNullOrWhiteSpace(terminalId))
                {
                    throw new System.ArgumentException("TerminalId is required.");
                }
            }

            private void ValidateError()
            {
                // Passes for any enum value that was set, including one whose numeric value is
                // zero, because only the presence of a value is tested.
                if (!error.HasValue)
                {
                    throw new System.ArgumentException("Error is required.");
                }
            }
        }

        /// <summary>
        /// The lists go straight to string.Join without a null check because the constructor never
        /// leaves them null. An empty list prints as receipts=[], and null elements print as empty
        /// text between the separators.
        /// </summary>
        public override string ToString()
        {
            return "TransactionFailureResult{" +
                    "ecrId='" + ecrId + '\'' +
                    ", terminalId='" + terminalId + '\'' +
                    ", serviceId='" + serviceId + '\'' +
                    ", error=" + error +
                    ", additionalReason='" + additionalReason + '\'' +
                    ", transactionType=" + transactionType +
                    ", ecrTransactionId=" + ecrTransactionId +
                    ", terminalTransactionId=" + terminalTransactionId +
                    ", acquirerTransactionId=" + acquirerTransactionId +
                    ", originalAcquirerTransactionId=" + originalAcquirerTransactionId +
                    ", online=" + online +
                    ", paymentInstrumentData=" + paymentInstrumentData +
                    ", receipts=[" + string.Join(", ", receipts) + ']' +
                    ", tokens=[" + string.Join(", ", tokens) + ']' +
                    ", tokenResponses=[" + string.Join(", ", tokenResponses) + ']' +
                    '}';
        }
    }
}
