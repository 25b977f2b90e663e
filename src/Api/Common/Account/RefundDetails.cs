/*
 * Carries a refund's requested amount, which the internal Builder validates before the private
 * constructor stores it. Only this assembly can create instances, and each holds an amount above
 * zero and no more than 99999999.999999.
 */
using System;

namespace Ixdara.Vim.Api.Common.Account
{
    public class RefundDetails
    {
        private readonly decimal requestedAmount;

        internal class Builder
        {
            /// <summary>
            /// Left at its default of 0 when RequestedAmount is not called, so Build then fails
            /// with the zero message.
            /// </summary>
            internal decimal requestedAmount;

            public Builder()
            {
            }

            public Builder RequestedAmount(decimal val)
            {
                requestedAmount = val;
                return this;
            }

            public RefundDetails Build()
            {
                ValidateRequestedAmount();

                return new RefundDetails(this);
            }

            private void ValidateRequestedAmount()
            {
                // The order of the checks decides the message: 150000000 hits the maximum check, 0
                // the zero check and -1 the negative check.
                if (requestedAmount.CompareTo(99999999.999999m) > 0)
                {
                    throw new ArgumentException("Requested amount " + requestedAmount.ToString() + " is greater than maximum allowed amount " + 99999999.999999m.ToString());
                }

                if (requestedAmount == 0)
                {
                    throw new ArgumentException("Requested amount may not be zero.");
                }

                if (requestedAmount < 0)
                {
                    throw new ArgumentException("Requested amount cannot be less than zero.");
                }
            }
        }

        private RefundDetails(RefundDetails.Builder builder)
        {
            requestedAmount = builder.requestedAmount;
        }

        public decimal RequestedAmount
        {
            get { return requestedAmount; }
        }

        public override string ToString()
        {
            return "RefundDetails{" +
                   "requestedAmount=" + requestedAmount.ToString() +
                   "}";
        }
    }
}
