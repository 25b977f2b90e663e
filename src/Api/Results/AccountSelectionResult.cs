/*
 * Represents a successful account selection, holding the ecr and terminal identifiers and the
 * selected account. The nested Builder gathers values through chained setters. Build refuses to
 * create a result without an account id, then the private constructor copies the fields into
 * readonly storage.
 */
using System;
using Ixdara.Vim.Api.Common.Account;

namespace Ixdara.Vim.Api.Results
{
    public class AccountSelectionResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly AccountId accountId;

        public string EcrId
        {
            get { return ecrId; }
        }

        public string TerminalId
        {
            get { return terminalId; }
        }

        public AccountId AccountId
        {
            get { return accountId; }
        }

        public override string ToString()
        {
            return "AccountSelectionResult{" +
                "ecrId='" + ecrId + '\'' +
                ", terminalId='" + terminalId + '\'' +
                ", accountId=" + accountId +
                '}';
        }

        private AccountSelectionResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            accountId = builder.accountId;
        }
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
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
            public Builder AccountId(AccountId val)
            {
                accountId = val;
                return this;
            }

            /// <summary>
            /// Validation runs before construction, so a missing account id raises
            /// ArgumentException and no result object is created. The ecr and terminal ids are not
            /// checked and may be null.
            /// </summary>
            public AccountSelectionResult Build()
            {
                ValidateAccountId();
                return new AccountSelectionResult(this);
            }

            /// <summary>
            /// Checks only for null; any non-null AccountId passes regardless of its contents.
            /// </summary>
            private void ValidateAccountId()
            {
                if (accountId == null)
                    throw new ArgumentException("Account id is required.");
            }
        }
    }
}
