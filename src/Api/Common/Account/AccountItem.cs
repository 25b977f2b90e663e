/*
 * Immutable account record assembled through the nested Builder. Callers set fields with chained
 * setters, then Build runs the required-field and consistency checks before the private
 * constructor copies the values. The builder holds status and currency as nullable so it can
 * detect an unset value, and unwraps them only after the checks pass. The remaining amount falls
 * back to the total amount when it was never set. The locked-by field is tied to the Locked status
 * in both directions.
 */
using System;

namespace Ixdara.Vim.Api.Common.Account
{
    /// <summary>
    /// Account item.
    /// </summary>
    public class AccountItem
    {
        private readonly AccountId accountId;
        private readonly AccountStatusType status;
        private readonly string accountLockedBy;
        /// <summary>
        /// Build does not check this field, so it may be null.
        /// </summary>
        private readonly string operatorId; // Optional.
        private readonly CurrencyType currency;
        private readonly decimal totalAmount;
        private readonly decimal remainingAmount;

        public AccountId AccountId
        {
            get { return accountId; }
        }

        public AccountStatusType Status
        {
            get { return status; }
        }

        public string AccountLockedBy
        {
            get { return accountLockedBy; }
        }

        public string OperatorId
        {
            get { return operatorId; }
        }

        public CurrencyType Currency
        {
            get { return currency; }
        }

        public decimal TotalAmount
        {
            get { return totalAmount; }
        }

        public decimal RemainingAmount
        {
            get { return remainingAmount; }
        }

        public override string ToString()
        {
            return "AccountItem{" +
                "accountId=" + accountId +
                ", status=" + status +
                ", accountLockedBy='" + accountLockedBy + '\'' +
                ", operatorId='" + operatorId + '\'' +
                ", currency=" + currency +
                ", totalAmount=" + totalAmount +
                ", remainingAmount=" + remainingAmount +
                '}';
        }

        /// <summary>
        /// Only Build calls this, and only after validation, so the .Value unwraps of status and
        /// currency never meet null.
        /// </summary>
        private AccountItem(Builder builder)
        {
            accountId = builder.accountId;
            status = builder.status.Value;
            accountLockedBy = builder.accountLockedBy;
            operatorId = builder.operatorId;
            currency = builder.currency.Value;
            totalAmount = builder.totalAmount;
            // Example: a total of 50 with no RemainingAmount call gives a remaining amount of 50,
            // while calling RemainingAmount(20) gives 20. The remaining amount has no range check.
            remainingAmount = builder.remainingAmount ?? builder.totalAmount;
        }

        /// <summary>
        /// Mutable, chainable collector. Each setter overwrites the previous value and returns the
        /// same builder, and each Build call creates a new item from the current values.
        /// </summary>
        public class Builder
        {
            internal AccountId accountId;
            internal AccountStatusType? status;
            internal string accountLockedBy;
            internal string operatorId;
            internal CurrencyType? currency;
            internal decimal totalAmount;
            internal decimal? remainingAmount;

            public Builder()
            {
            }

            public Builder AccountId(AccountId val)
            {
                accountId = val;
                return this;
            }

            public Builder Status(AccountStatusType val)
            {
                status = val;
                return this;
            }

            public Builder AccountLockedBy(string val)
            {
                accountLockedBy = val;
                return this;
            }

            public Builder OperatorId(string val)
            {
                operatorId = val;
                return this;
            }

            public Builder Currency(CurrencyType val)
            {
                currency = val;
                return this;
            }

            public Builder TotalAmount(decimal val)
            {
                totalAmount = val;
                return this;
            }

            public Builder RemainingAmount(decimal val)
            {
                remainingAmount = val;
                return this;
            }

            /// <summary>
            /// The first failing check throws ArgumentException and nothing is built.
            /// ValidateStatus runs before ValidateAccountLockedBy, so the lock check always sees a
            /// status that is set.
            /// </summary>
            public AccountItem Build()
            {
                ValidateAccountId();
                ValidateCurrency();
                ValidateStatus();
                ValidateAccountLockedBy();
                ValidateTotalAmount();
                return new AccountItem(this);
            }

            private void ValidateAccountId()
            {
                if (accountId == null)
                {
                    throw new ArgumentException("Account id is required.");
                }
            }

            private void ValidateCurrency()
            {
                if (currency == null)
                {
                    throw new ArgumentException("Currency is required.");
                }
            }

            private void ValidateStatus()
            {
                if (status == null)
                {
                    throw new ArgumentException("Status is required.");
                }
            }

            /// <summary>
            /// Locked requires a non-null locked-by value, and every other status forbids one. Only
            /// null is tested, so an empty string counts as set.
            /// </summary>
            private void ValidateAccountLockedBy()
            {
                if (status == AccountStatusType.Locked && accountLockedBy == null)
                {
                    throw new ArgumentException("Account locked by is required if account status locked.");
                }

                if (status != AccountStatusType.Locked && accountLockedBy != null)
                {
                    throw new ArgumentException("Account locked by allowed only if status locked.");
                }
            }

            /// <summary>
            /// The accepted range is above zero up to 99999999.999999 inclusive. For example,
            /// 100000000 fails the first check, 0 fails the second and -1 fails the third, while
            /// 0.000001 passes.
            /// </summary>
            private void ValidateTotalAmount()
            {
                if (totalAmount.CompareTo(99999999.999999m) > 0)
                {
                    throw new ArgumentException(
                        "Total amount " + totalAmount + " is greater than maximum allowed amount " +
                        99999999.999999m);
                }

                if (totalAmount == decimal.Zero)
                {
                    throw new ArgumentException("Total amount may not be zero.");
                }

                if (totalAmount < decimal.Zero)
                {
                    throw new ArgumentException("Total amount cannot be less than zero.");
                }
            }
        }
    }
}
