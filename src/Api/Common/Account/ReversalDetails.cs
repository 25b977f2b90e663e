/*
 * Describes a reversal by the terminal transaction id to reverse and the amount reversed. The
 * internal Builder collects both values, and Build validates the id and then the amount. The
 * private constructor stores them in readonly fields, so only this assembly can create instances.
 */
using System;

namespace Ixdara.Vim.Api.Common.Account
{
    public class ReversalDetails
    {
        private readonly TransactionId terminalTransactionId;
        private readonly decimal reversedAmount;

        internal class Builder
        {
            internal TransactionId terminalTransactionId;
            internal decimal reversedAmount;

            public Builder()
            {
            }

            public Builder TerminalTransactionId(TransactionId val)
            {
                terminalTransactionId = val;
                return this;
            }

            public Builder ReversedAmount(decimal val)
            {
                reversedAmount = val;
                return this;
            }

            public ReversalDetails Build()
            {
                // The id is checked before the amount, so a builder with neither set reports the
                // missing id.
                ValidateTransactionId();
                ValidateReversedAmount();

                return new ReversalDetails(this);
            }

            private void ValidateTransactionId()
            {
                if (terminalTransactionId == null)
                {
                    throw new ArgumentException("Terminal transaction id is required.");
                }
            }

            private void ValidateReversedAmount()
            {
                // The amount must be above zero and at most 99999999.999999. An unset amount stays
                // 0 and fails the zero check, while -0.01 passes the first two checks and fails
                // the negative one.
                if (reversedAmount.CompareTo(99999999.999999m) > 0)
                {
                    throw new ArgumentException("Reversed amount " + reversedAmount.ToString() + " is greater than maximum allowed amount " + 99999999.999999m.ToString());
                }

                if (reversedAmount == 0)
                {
                    throw new ArgumentException("Reversed amount may not be zero.");
                }

                if (reversedAmount < 0)
                {
                    throw new ArgumentException("Reversed amount cannot be less than zero.");
                }
            }
        }

        private ReversalDetails(ReversalDetails.Builder builder)
        {
            terminalTransactionId = builder.terminalTransactionId;
            reversedAmount = builder.reversedAmount;
        }

        public TransactionId TerminalTransactionId
        {
            get
            {
                return terminalTransactionId;
            }
        }

        /// <summary>
        /// Exposes the reversed amount under the name RequestedAmount; it returns the value given
        /// to the builder's ReversedAmount.
        /// </summary>
        public decimal RequestedAmount
        {
            get
            {
                return reversedAmount;
            }
        }

        public override string ToString()
        {
            // The label printed here is reversedAmount, not the property name.
            return "ReversalDetails{" +
                   "terminalTransactionId=" + (terminalTransactionId != null ? terminalTransactionId.ToString() : null) +
                   ", reversedAmount=" + reversedAmount.ToString() +
                   "}";
        }
    }
}
