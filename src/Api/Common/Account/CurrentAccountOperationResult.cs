/*
 * Reports the account operation currently in effect, with an optional terminal transaction id. Its
 * Builder requires only the operation. Build throws ArgumentException when the operation is unset;
 * otherwise it passes itself to the private constructor, which copies both values into readonly
 * fields.
 */
using System;

namespace Ixdara.Vim.Api.Common.Account
{
    public class CurrentAccountOperationResult
    {
        private readonly AccountOperationType accountOperation;
        private readonly TransactionId terminalTransactionId;

        public class Builder
        {
            /// <summary>
            /// Nullable so that an unset operation can be told apart from CompletePayment, the
            /// enum's first value.
            /// </summary>
            internal AccountOperationType? accountOperation;
            internal TransactionId terminalTransactionId;

            public Builder()
            {
            }

            public Builder AccountOperation(AccountOperationType val)
            {
                accountOperation = val;
                return this;
            }

            public Builder TerminalTransactionId(TransactionId val)
            {
                terminalTransactionId = val;
                return this;
            }

            public CurrentAccountOperationResult Build()
            {
                ValidateParameters();

                return new CurrentAccountOperationResult(this);
            }

            private void ValidateParameters()
            {
                // The terminal transaction id is not checked, so it may be null in the built
                // result.
                if (accountOperation == null)
                {
                    throw new ArgumentException("Account operation is required.");
                }
            }
        }

        private CurrentAccountOperationResult(Builder builder)
        {
            terminalTransactionId = builder.terminalTransactionId;
            // .Value does not throw here because ValidateParameters has already rejected null.
            accountOperation = builder.accountOperation.Value;
        }

        public AccountOperationType AccountOperation
        {
            get { return accountOperation; }
        }

        public TransactionId TerminalTransactionId
        {
            get { return terminalTransactionId; }
        }

        public override string ToString()
        {
            // A null transaction id prints as nothing after its label.
            return "CurrentAccountOperationResult{" +
                   "accountOperation=" + accountOperation.ToString() +
                   ", terminalTransactionId=" + (terminalTransactionId != null ? terminalTransactionId.ToString() : null) +
                   "}";
        }
    }
}
