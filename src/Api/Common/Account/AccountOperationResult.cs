/*
 * Holds the outcome of an account operation: the operation kind plus exactly one of a
 * TransactionResult or a TransactionFailureResult. Instances are made only through the nested
 * Builder. Its Build validates the collected values and then passes itself to the private
 * constructor, so every built object already meets these rules. Fields are readonly and exposed
 * only through getters, so a result cannot change after Build.
 */
using System;
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api.Common.Account
{
    public class AccountOperationResult
    {
        private readonly AccountOperationType accountOperation;
        private readonly TransactionResult transactionResult;
        private readonly TransactionFailureResult transactionFailureResult;

        public class Builder
        {
            /// <summary>
            /// Nullable so that Build can tell an operation that was never set apart from
            /// CompletePayment, the enum's first and default value.
            /// </summary>
            internal AccountOperationType? accountOperation;
            internal TransactionResult transactionResult;
            internal TransactionFailureResult transactionFailureResult;

            public Builder()
            {
            }

            public Builder AccountOperation(AccountOperationType val)
            {
                accountOperation = val;
                return this;
            }

            public Builder TransactionResult(TransactionResult val)
            {
                transactionResult = val;
                return this;
            }

            public Builder TransactionFailureResult(TransactionFailureResult val)
            {
                transactionFailureResult = val;
                return this;
            }

            public AccountOperationResult Build()
            {
                // The operation is checked first, so a builder missing both the operation and any
                // result reports the missing operation.
                ValidateAccountOperation();
                ValidateTransactionResult();

                return new AccountOperationResult(this);
            }

            private void ValidateAccountOperation()
            {
                if (accountOperation == null)
                {
                    throw new ArgumentException("Account operation is required.");
                }
            }

            private void ValidateTransactionResult()
            {
                // Enforces exactly one result: leaving both unset or setting both throws
                // ArgumentException. Setting a failure result after a success result therefore
                // makes Build fail rather than keep the later value.
                if (transactionResult == null && transactionFailureResult == null)
                {
                    throw new ArgumentException("Transaction result or failure result is required.");
                }
                if (transactionResult != null && transactionFailureResult != null)
                {
                    throw new ArgumentException("Only one transaction result possible.");
                }
            }
        }

        private AccountOperationResult(Builder builder)
        {
            // .Value does not throw here because Build has already rejected a null operation.
            accountOperation = builder.accountOperation.Value;
            transactionResult = builder.transactionResult;
            transactionFailureResult = builder.transactionFailureResult;
        }

        public AccountOperationType AccountOperation
        {
            get { return accountOperation; }
        }

        public TransactionResult TransactionResult
        {
            get { return transactionResult; }
        }

        public TransactionFailureResult TransactionFailureResult
        {
            get { return transactionFailureResult; }
        }

        public override string ToString()
        {
            // A null result adds nothing after its label, since C# string concatenation treats a
            // null string as empty.
            return "AccountOperationResult{" +
                   "accountOperation=" + accountOperation.ToString() +
                   ", transactionResult=" + (transactionResult != null ? transactionResult.ToString() : null) +
                   ", transactionFailureResult=" + (transactionFailureResult != null ? transactionFailureResult.ToString() : null) +
                   "}";
        }
    }
}
