using System.Collections.Generic;
using Ixdara.Vim.Api.Common.Account;

namespace Ixdara.Vim.Api.Parameters
{
    /// <summary>
    /// This class describes the parameter object for account selection request. 
    /// It contains list of account item from which account should be selected.
    /// </summary>
    public class AccountSelectionParameters
    {

        private readonly string ecrId;
        /// <summary>
        /// This list is shared with the builder that created it and is exposed as is by
        /// AccountItems, so changes made through either one show up in both.
        /// </summary>
        private readonly List<AccountItem> accountItems;

        /// <summary>
        /// Indicates device identifier against which client will issue requests (i.e. IP/IMEI address) 
        /// </summary>
        /// <returns> Unique ECR identifier </returns> 
        public string EcrId
        {
            get { return this.ecrId; }
        }

        /// <summary>
        /// Returns list of account item from which account should be selected.
        /// </summary>
        /// <returns> Account item list</returns>        
        public List<AccountItem> AccountItems
        {
            get { return this.accountItems; }
        }

        /// <summary>
        /// Outputs all parameters in a readable format.
        /// </summary>
        public override string ToString()
        {
            // An empty list prints as "[]", because string.Join returns an empty string for no
            // items.
            return "AccountSelectionParameters{" +
                "ecrId='" + EcrId + '\'' +
                ", accountItems=[" + string.Join(", ", AccountItems) +
                "]}";
        }

        /// <summary>
        /// Convenience builder for class constructors.
        /// </summary>
        public class Builder
        {
            internal string ecrId;
            /// <summary>
            /// Duplicates are judged by the equality of AccountItem, and the first added entry
            /// keeps its place.
            /// </summary>
            internal readonly List<AccountItem> accountItems = new List<AccountItem>();

            /// <summary>
            /// Initializes a new instance of AccountSelectionParameters
            /// </summary>
            public Builder() { }

            /// <summary>
            /// Sets an identifier against which client will issue requests (i.e. IP/ID address)
            /// </summary>
            /// <param name="ecrId">Unique ECR identifier</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="AccountSelectionParameters.EcrId"/>
            public Builder EcrId(string ecrId)
            {
                this.ecrId = ecrId;
                return this;
            }

            /// <summary>
            /// Sets an account item from which account should be selected
            /// </summary>
            /// <param name="val">Account item</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="AccountSelectionParameters.AccountItems"/>
            public Builder AddAccountItem(AccountItem val)
            {
                // Null and repeated items are dropped silently, so the list length can be smaller
                // than the number of add calls.
                if (val != null && !this.accountItems.Contains(val))
                {
                    this.accountItems.Add(val);
                }
                return this;
            }

            /// <summary>
            /// Finalize the current state of the builder and creates a
            /// new AccountSelectionParameters-object.
            /// </summary>
            /// <returns>The resulting AccountSelectionParameters-object.</returns>
            public AccountSelectionParameters Build()
            {
                // An empty account list is accepted here; only the identifier is required.
                ValidateEcrId();
                return new AccountSelectionParameters(this);
            }
            
            private void ValidateEcrId()
            {
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }
        }

        private AccountSelectionParameters(Builder builder)
        {
            this.ecrId = builder.ecrId;
            // The builder list is never null, so the fallback is not reached and the builder's own
            // list is stored.
            this.accountItems = builder.accountItems ?? new List<AccountItem>(0);
        }
    }
}
