/*
 * Describes an account search: a required account id search string, an optional set of account
 * statuses and an optional operator id. The nested Builder collects the values, Build rejects a
 * missing search string, and the private constructor copies the builder's fields into readonly
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdara.Vim.Api.Common.Account
{
    public class AccountSearchCriteria
    {
        private readonly string accountIdSearchString;
        private readonly List<AccountStatusType> accountStatus;
        private readonly string operatorId;

        public class Builder
        {
            /// <summary>
            /// Starts empty and is filled only by AddAccountStatus, so criteria built without
            /// statuses carry an empty list.
            /// </summary>
            internal readonly List<AccountStatusType> accountStatus = new List<AccountStatusType>();
            internal string accountIdSearchString;
            internal string operatorId;

            public AccountSearchCriteria.Builder AccountIdSearchString(string val)
            {
                accountIdSearchString = val;
                return this;
            }

            public AccountSearchCriteria.Builder AddAccountStatus(AccountStatusType val)
            {
                // Ignores repeats: adding Open, Open, Locked leaves [Open, Locked], in first-added
                // order.
                if (!accountStatus.Contains(val))
                {
                    accountStatus.Add(val);
                }
                return this;
            }

            public AccountSearchCriteria.Builder OperatorId(string val)
            {
                operatorId = val;
                return this;
            }

            public AccountSearchCriteria Build()
            {
                ValidateParameters();

                return new AccountSearchCriteria(this);
            }

            private void ValidateParameters()
            {
                // Only null is rejected; the operator id and statuses may stay unset.
                if (accountIdSearchString == null)
                {
                    throw new ArgumentException("Account id search string is required.");
                }
            }
        }

        private AccountSearchCriteria(AccountSearchCriteria.Builder builder)
        {
            accountIdSearchString = builder.accountIdSearchString;
            // Keeps the builder's list instance rather than copying it.
            accountStatus = builder.accountStatus != null ? builder.accountStatus : new List<AccountStatusType>(0);
            operatorId = builder.operatorId;
        }

        public string AccountIdSearchString
        {
            get { return accountIdSearchString; }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public List<AccountStatusType> AccountStatus
        {
            get { return accountStatus; }
        }

        public string OperatorId
        {
            get { return operatorId; }
        }

        public override string ToString()
        {
            // Statuses print comma-separated in brackets, for example accountStatus=[Open,
            // Locked]; the string fields are wrapped in single quotes.
            return "AccountSearchCriteria{" +
                   "accountIdSearchString=\'" + accountIdSearchString + '\'' +
                   ", accountStatus=[" + string.Join(", ", accountStatus.Select(curr => curr.ToString()).ToArray()) + "]" +
                   ", operatorId=\'" + operatorId + '\'' +
                   "}";
        }
    }
}
