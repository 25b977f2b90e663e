/*
 * Holds the outcome of a failed account operation selection as an immutable record: the ecr and
 * terminal identifiers, the failure error type, an optional free-text reason and the account
 * involved. Values are gathered on the nested Builder through chained setters. When Build runs,
 * the private constructor copies them into readonly fields, so the object cannot change after
 * creation. Nothing is validated, so any field left unset stays null or keeps its type's default
 * value.
 */
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Account;

namespace Ixdara.Vim.Api.Results
{
    public class AccountOperationSelectionFailureResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly FailureErrorType error;
        private readonly string additionalReason;
        private readonly AccountId accountId;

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

        public AccountId AccountId
        {
            get { return accountId; }
        }

        /// <summary>
        /// Renders every field inside braces. String fields are quoted, while error and accountId
        /// use their own ToString. A null field shows as an empty value because string
        /// concatenation treats null as empty text.
        /// </summary>
        public override string ToString()
        {
            return "AccountOperationSelectionFailureResult{" +
                   "ecrId='" + ecrId + '\'' +
                   ", terminalId='" + terminalId + '\'' +
                   ", error=" + error +
                   ", additionalReason='" + additionalReason + '\'' +
                   ", accountId=" + accountId +
                   '}';
        }

        private AccountOperationSelectionFailureResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            error = builder.error;
            additionalReason = builder.additionalReason;
            accountId = builder.accountId;
        }
        /// <summary>
        /// Internal, so only code in this assembly can create these results. Each setter returns
        /// the same builder for chaining, and calling one twice keeps the last value.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal FailureErrorType error;
            internal string additionalReason;
            internal AccountId accountId;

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
            public Builder AccountId(AccountId val)
            {
                accountId = val;
                return this;
            }

            public AccountOperationSelectionFailureResult Build()
            {
                return new AccountOperationSelectionFailureResult(this);
            }
        }
    }
}
