/*
 * Immutable record of a completed transaction, built the same way as the failure result: chained
 * Builder setters store values, Build validates, and a private constructor copies everything
 * across. Validation covers the ECR, service and terminal ids, both transaction ids and the
 * authorised amount, with the ECR transaction id exempt for reversals. Unset lists become empty
 * lists in the constructor. Unset strings, ids and payment instrument data stay null, and unset
 * amounts stay zero. ToString prints every field and joins list contents inside square brackets.
 */
using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.PaymentInstrumentData;
using Ixdara.Vim.Api.Common.Receipt;
using Ixdara.Vim.Api.Common.Token;

namespace Ixdara.Vim.Api.Results
{
    public class TransactionResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly string serviceId;
        private readonly TransactionType transactionType;
        private readonly TransactionId ecrTransactionId;
        private readonly TransactionId terminalTransactionId;
        /// <summary>
        /// Acquirer fields are optional: Build checks none of them, so they may stay null.
        /// </summary>
        private readonly string acquirerMerchantId;
        private readonly string acquirerTerminalId;
        private readonly TransactionId acquirerTransactionId;
        /// <summary>
        /// Optional and unchecked, like the other acquirer ids; it stays null when not set.
        /// </summary>
        private readonly TransactionId originalAcquirerTransactionId;
        private readonly string terminalReconciliationId;
        /// <summary>
        /// Build makes sure this is greater than zero and no more than MaximumAuthorizedAmount.
        /// Cashback and tip amounts carry no such check and may be zero or negative.
        /// </summary>
        private readonly decimal authorizedAmount;
        private readonly decimal cashbackAmount;
        private readonly decimal tipAmount;
        /// <summary>
        /// False unless the builder's Online setter is called with true.
        /// </summary>
        private readonly bool online;
        /// <summary>
        /// May be null. It is copied as given and is independent of the authenticationMethods list,
        /// which the constructor never leaves null.
        /// </summary>
        private readonly AuthenticationMethodType? authenticationMethod;
        private readonly List<AuthenticationMethodType> authenticationMethods;
        private readonly string approvalCode;
        private readonly PaymentInstrumentData paymentInstrumentData;
        /// <summary>
        /// The same list instance the caller handed to the builder, or a new empty list when none
        /// was given.
        /// </summary>
        private readonly List<Receipt> receipts;
        private readonly List<Token> tokens;
        private readonly List<TokenResponse> tokenResponses;

        public string EcrId { get { return ecrId; } }
        public string TerminalId { get { return terminalId; } }
        public string ServiceId { get { return serviceId; } }
        public TransactionType TransactionType { get { return transactionType; } }
        public TransactionId EcrTransactionId { get { return ecrTransactionId; } }
        public TransactionId TerminalTransactionId { get { return terminalTransactionId; } }
        public string AcquirerMerchantId { get { return acquirerMerchantId; } }
        public string AcquirerTerminalId { get { return acquirerTerminalId; } }
        public TransactionId AcquirerTransactionId { get { return acquirerTransactionId; } }
        public TransactionId OriginalAcquirerTransactionId { get { return originalAcquirerTransactionId; } }
        public string TerminalReconciliationId { get { return terminalReconciliationId; } }
        public decimal AuthorizedAmount { get { return authorizedAmount; } }
        public decimal CashbackAmount { get { return cashbackAmount; } }
        public decimal TipAmount { get { return tipAmount; } }
        public bool Online { get { return online; } }
        public AuthenticationMethodType? AuthenticationMethod { get { return authenticationMethod; } }
        public List<AuthenticationMethodType> AuthenticationMethods { get { return authenticationMethods; } }
        public string ApprovalCode { get { return approvalCode; } }
        public PaymentInstrumentData PaymentInstrumentData { get { return paymentInstrumentData; } }
        public List<Receipt> Receipts { get { return receipts; } }
        public List<Token> Tokens { get { return tokens; } }
        public List<TokenResponse> TokenResponses { get { return tokenResponses; } }

        /// <summary>
        /// Reachable only from Builder.Build, so every instance has passed all six checks in Build.
        /// </summary>
        private TransactionResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            serviceId = builder.serviceId;
            transactionType = builder.transactionType;
            ecrTransactionId = builder.ecrTransactionId;
            terminalTransactionId = builder.terminalTransactionId;
            acquirerMerchantId = builder.acquirerMerchantId;
            acquirerTerminalId = builder.acquirerTerminalId;
            acquirerTransactionId = builder.acquirerTransactionId;
            originalAcquirerTransactionId = builder.originalAcquirerTransactionId;
            terminalReconciliationId = builder.terminalReconciliationId;
            authorizedAmount = builder.authorizedAmount;
            cashbackAmount = builder.cashbackAmount;
            tipAmount = builder.tipAmount;
            online = builder.online;
            authenticationMethod = builder.authenticationMethod;
            // An unset list becomes an empty one here so properties and ToString never hand out
            // null. For example, a result built without AuthenticationMethods prints
            // authenticationMethods=[].
            authenticationMethods = builder.authenticationMethods ?? new List<AuthenticationMethodType>(0);
            approvalCode = builder.approvalCode;
            paymentInstrumentData = builder.paymentInstrumentData;
            receipts = builder.receipts ?? new List<Receipt>(0);
            tokens = builder.tokens ?? new List<Token>(0);
            tokenResponses = builder.tokenResponses ?? new List<TokenResponse>(0);
        }

        public class Builder
        {
            /// <summary>
            /// Eight integer digits and six fractional digits. An amount equal to this value is
            /// accepted, and anything larger is rejected by ValidateAuthorizedAmount.
            /// </summary>
            private const decimal MaximumAuthorizedAmount = 99999999.999999m;

            /// <summary>
            /// Internal fields let the outer constructor read them directly and are also visible to
            /// the rest of the assembly.
            /// </summary>
            internal string ecrId;
            internal string terminalId;
            internal string serviceId;
            /// <summary>
            /// Also steers validation, since ValidateEcrTransactionId skips its check only when
            /// this is Reversal. If it is never set it keeps the enum's default value.
            /// </summary>
            internal TransactionType transactionType;
            internal TransactionId ecrTransactionId;
            internal TransactionId terminalTransactionId;
            internal string acquirerMerchantId;
            internal string acquirerTerminalId;
            internal TransactionId acquirerTransactionId;
            internal TransactionId originalAcquirerTransactionId;
            internal string terminalReconciliationId;
            /// <summary>
            /// Starts at zero, which ValidateAuthorizedAmount rejects, so a builder that never
            /// calls AuthorizedAmount cannot build.
            /// </summary>
            internal decimal authorizedAmount;
            internal decimal cashbackAmount;
            internal decimal tipAmount;
            internal bool online;
            internal AuthenticationMethodType? authenticationMethod;
            internal List<AuthenticationMethodType> authenticationMethods;
            internal string approvalCode;
            internal PaymentInstrumentData paymentInstrumentData;
            internal List<Receipt> receipts;
            internal List<Token> tokens;
            internal List<TokenResponse> tokenResponses;

            public Builder()
            {
            }

            /// <summary>
            /// As in the failure result, each setter stores its argument unchanged and returns
            /// this; no value is checked until Build.
            /// </summary>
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

            public Builder AcquirerMerchantId(string val)
            {
                acquirerMerchantId = val;
                return this;
            }

            public Builder AcquirerTerminalId(string val)
            {
                acquirerTerminalId = val;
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

            public Builder TerminalReconciliationId(string val)
            {
                terminalReconciliationId = val;
                return this;
            }

            public Builder AuthorizedAmount(decimal val)
            {
                authorizedAmount = val;
                return this;
            }

            public Builder CashbackAmount(decimal val)
            {
                cashbackAmount = val;
                return this;
            }

            public Builder TipAmount(decimal val)
            {
                tipAmount = val;
                return this;
            }

            public Builder Online(bool val)
            {
                online = val;
                return this;
            }

            /// <summary>
            /// Takes a nullable value, so a previously set method can be cleared by passing null.
            /// </summary>
            public Builder AuthenticationMethod(AuthenticationMethodType? val)
            {
                authenticationMethod = val;
                return this;
            }

            public Builder AuthenticationMethods(List<AuthenticationMethodType> val)
            {
                authenticationMethods = val;
                return this;
            }

            public Builder ApprovalCode(string val)
            {
                approvalCode = val;
                return this;
            }

            public Builder PaymentInstrumentData(PaymentInstrumentData val)
            {
                paymentInstrumentData = val;
                return this;
            }

            /// <summary>
            /// The list is stored by reference, so later changes to it through the caller's
            /// variable show up in the built result.
            /// </summary>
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
            /// The first failing check throws and stops the build, so the order of the checks
            /// decides which message a caller sees when several fields are wrong. The builder keeps
            /// its state, so it can be adjusted and built again.
            /// </summary>
            public TransactionResult Build()
            {
                ValidateEcrId();
                ValidateEcrTransactionId();
                ValidateTerminalTransactionId();
                ValidateServiceId();
                ValidateTerminalId();
                // Runs last, so id problems are reported before any amount problem.
                ValidateAuthorizedAmount();

                return new TransactionResult(this);
            }

            private void ValidateEcrId()
            {
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }

            private void ValidateEcrTransactionId()
            {
                // The transaction type is read as it stands at Build time, so TransactionType may
                // be set before or after EcrTransactionId. For a reversal the ECR transaction id
                // may be null or incomplete.
                if (transactionType != Ixdara.Vim.Api.Common.TransactionType.Reversal && IsTransactionIdInvalid(ecrTransactionId))
                {
                    throw new System.ArgumentException("A valid EcrTransactionId is required. (Make sure DateTime.Kind is specified).");
                }
            }

            /// <summary>
            /// Returns true when the id is unusable. The null test comes first so the
            /// short-circuiting || never dereferences a null id. A Timestamp equal to
            /// DateTime.MinValue fails; that is also the default of an unset DateTime. A Kind of
            /// Unspecified also fails, as with a DateTime constructed without a DateTimeKind
            /// argument, while Utc or Local passes.
            /// </summary>
            private bool IsTransactionIdInvalid(TransactionId transId)
            {
                return transId == null ||
                       string.IsNullOrWhiteSpace(transId.Id) ||
                       transId.Timestamp == DateTime.MinValue ||
                       transId.Timestamp.Kind == DateTimeKind.Unspecified;
            }

            private void ValidateTerminalTransactionId()
            {
                // Unlike the ECR transaction id, the terminal transaction id is required for every
                // transaction type, reversals included.
                if (IsTransactionIdInvalid(terminalTransactionId))
                {
                    throw new System.ArgumentException("A valid TerminalTransactionId is required. (Make sure DateTime.Kind is specified).");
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

            private void ValidateAuthorizedAmount()
            {
                // Order decides which message appears. 100000000m exceeds the maximum and fails
                // here first, 0 passes this test and fails the next, and -5 passes both and fails
                // the last. Any positive value up to and including the maximum passes all three.
                if (authorizedAmount.CompareTo(MaximumAuthorizedAmount) > 0)
                {
                    // The message embeds both numbers using the current culture's decimal
                    // formatting.
                    throw new System.ArgumentException("AuthorizedAmount " + authorizedAmount + " is greater than maximum allowed amount " + MaximumAuthorizedAmount);
                }
                if (authorizedAmount == 0)
                {
                    throw new System.ArgumentException("AuthorizedAmount may not be zero.");
                }
                if (authorizedAmount < 0)
                {
                    throw new System.ArgumentException("AuthorizedAmount cannot be less than zero.");
                }
            }

        }

        /// <summary>
        /// The lists can be passed to string.Join directly because the constructor never leaves
        /// them null. A null authenticationMethod prints as an empty value after the equals sign.
        /// </summary>
        public override string ToString()
        {
            return "TransactionResult{" +
                    "ecrId='" + ecrId + '\'' +
                    ", terminalId='" + terminalId + '\'' +
                    ", serviceId='" + serviceId + '\'' +
                    ", transactionType=" + transactionType +
                    ", ecrTransactionId=" + ecrTransactionId +
                    ", terminalTransactionId=" + terminalTransactionId +
                    ", acquirerMerchantId='" + acquirerMerchantId + '\'' +
                    ", acquirerTerminalId='" + acquirerTerminalId + '\'' +
                    ", acquirerTransactionId=" + acquirerTransactionId +
                    ", originalAcquirerTransactionId=" + originalAcquirerTransactionId +
                    ", terminalReconciliationId='" + terminalReconciliationId + '\'' +
                    ", authorizedAmount=" + authorizedAmount +
                    ", cashbackAmount=" + cashbackAmount +
                    ", tipAmount=" + tipAmount +
                    ", online=" + online +
                    ", authenticationMethod=" + authenticationMethod +
                    ", authenticationMethods=[" + string.Join(", ", authenticationMethods) + ']' +
                    ", approvalCode='" + approvalCode + '\'' +
                    ", paymentInstrumentData=" + paymentInstrumentData +
                    ", receipts=[" + string.Join(", ", receipts) + ']' +
                    ", tokens=[" + string.Join(", ", tokens) + ']' +
                    ", tokenResponses=[" + string.Join(", ", tokenResponses) + ']' +
                    '}';
        }
    }
}
