using System.Collections.Generic;
using Ixdara.Vim.Api.Common.Account;

namespace Ixdara.Vim.Api.Parameters
{
    /// <summary>
    /// This class holds parameter object for requested operation on account item. 
    /// It contains unique account item for selected operation
    /// </summary>
    public class AccountOperationSelectionParameters
    {

        private readonly string ecrId;

        private readonly AccountItem accountItem;

        /// <summary>
        /// The list is handed over from the builder without copying, so it stays shared with that
        /// builder; later AddAccountOperationResult calls on the same builder also show up here.
        /// </summary>
        private readonly List<AccountOperationResult> accountOperationResult;

        private readonly CurrentAccountOperationResult currentAccountOperationResult;

        /// <summary>
        /// Indicates device identifier against which client will issue requests (i.e. IP/IMEI address) 
        /// </summary>
        /// <returns> Unique ECR identifier </returns> 
        public string EcrId
        {
            get { return this.ecrId; }
        }

        /// <summary>
        /// Returns account item for selected operation
        /// </summary>
        /// <returns> Account item object with unique account instance</returns>        
        public AccountItem AccountItem
        {
            get { return this.accountItem; }
        }

        /// <summary>
        /// Returns list of account operation result added previously by user
        /// </summary>
        /// <returns> Account operation result list </returns>        
        public List<AccountOperationResult> AccountOperationResult
        {
            // Returns the live list rather than a copy, so callers can change the contents of an
            // otherwise read-only object.
            get { return this.accountOperationResult; }
        }

        /// <summary>
        /// Returns current account operation result
        /// </summary>
        /// <returns> Account operation result object with account operation result for most recently executed account operation</returns>        
        public CurrentAccountOperationResult CurrentAccountOperationResult
        {
            get { return this.currentAccountOperationResult; }
        }

        /// <summary>
        /// Outputs all parameters in a readable format.
        /// </summary>
        public override string ToString()
        {
            // A null account item or result prints as an empty value instead of throwing, so this
            // text stays usable for logging partly built data.
            return "AccountOperationSelectionParameters{" +
                "ecrId='" + EcrId + '\'' +
                ", accountItem=" + (AccountItem == null ? "" : AccountItem.ToString()) +
                ", accountOperationResult=[" + string.Join(", ", AccountOperationResult) +
                "], currentAccountOperationResult=" + (CurrentAccountOperationResult == null ? "" : CurrentAccountOperationResult.ToString()) +
                '}';
        }

        private AccountOperationSelectionParameters(Builder builder)
        {
            this.ecrId = builder.ecrId;
            this.accountItem = builder.accountItem;
            // The builder list is created with the builder and never reassigned, so the empty
            // fallback is never taken; both objects point at one list.
            this.accountOperationResult = builder.accountOperationResults ?? new List<AccountOperationResult>(0);
            this.currentAccountOperationResult = builder.currentAccountOperationResult;
        }

        /// <summary>
        /// Convenience builder for class constructors.
        /// </summary>
        public class Builder
        {
            internal string ecrId;
            internal AccountItem accountItem;
            /// <summary>
            /// Insertion order is kept, and Contains relies on the equality of
            /// AccountOperationResult, so what counts as a duplicate depends on that type.
            /// </summary>
            internal readonly List<AccountOperationResult> accountOperationResults = new List<AccountOperationResult>();
            internal CurrentAccountOperationResult currentAccountOperationResult;

            /// <summary>
            /// Initializes a new instance of AccountOperationSelectionParameters
            /// </summary>
            public Builder() { }

            /// <summary>
            /// Sets an identifier against which client will issue requests (i.e. IP/ID address)
            /// </summary>
            /// <param name="ecrId">Unique ECR identifier</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="AccountOperationSelectionParameters.EcrId"/>
            public Builder EcrId(string ecrId)
            {
                this.ecrId = ecrId;
                return this;
            }

            /// <summary>
            /// Sets an account item for selected operation
            /// </summary>
            /// <param name="val">Account item object with unique account instance</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="AccountOperationSelectionParameters.AccountItem"/>
            public Builder AccountItem(AccountItem val)
            {
                this.accountItem = val;
                return this;
            }

            /// <summary>
            /// Sets list of account operation result added previously by user
            /// </summary>
            /// <param name="val">Account operation result</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="AccountOperationSelectionParameters.AccountOperationResult"/>
            public Builder AddAccountOperationResult(AccountOperationResult val)
            {
                // Null and already present results are skipped silently rather than rejected, so
                // the caller gets no signal that an add was ignored.
                if (val != null && !this.accountOperationResults.Contains(val))
                {
                    this.accountOperationResults.Add(val);
                }
                return this;
            }

            /// <summary>
            /// Sets current account operation result
            /// </summary>
            /// <param name="val">Account operation result object with account operation result for most recently executed account operation</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="AccountOperationSelectionParameters.CurrentAccountOperationResult"/>
            public Builder CurrentAccountOperationResult(CurrentAccountOperationResult val)
            {
                this.currentAccountOperationResult = val;
                return this;
            }

            /// <summary>
            /// Finalize the current state of the builder and creates a
            /// new AccountOperationSelectionParameters-object.
            /// </summary>
            /// <returns>The resulting AccountOperationSelectionParameters-object.</returns>
            public AccountOperationSelectionParameters Build()
            {
                // The identifier is checked before the account item, so when both are missing the
                // error reports the identifier first.
                ValidateEcrId();
                ValidateAccountItem();
                return new AccountOperationSelectionParameters(this);
            }

            private void ValidateEcrId()
            {
                // Whitespace-only identifiers are rejected as well as null and empty ones.
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }

            private void ValidateAccountItem()
            {
                // Only presence is checked here; the contents of the account item are not
                // validated.
                if (this.accountItem == null)
                {
                    throw new System.ArgumentException("Account item is required.");
                }
            }
        }
    }
}
