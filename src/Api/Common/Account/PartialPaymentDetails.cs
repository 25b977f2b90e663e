/*
 * Carries the requested amount of a partial payment. The nested Builder checks the amount before
 * the private constructor stores it. Because the Builder is internal, only this assembly can
 * create instances, and Build accepts only amounts above zero and at most 99999999.999999.
 */
using System;

namespace Ixdara.Vim.Api.Common.Account
{
    public class PartialPaymentDetails
    {
        private readonly decimal requestedAmount;

        internal class Builder
        {
            /// <summary>
            /// Stays at its default of 0 when RequestedAmount is never called, and Build then
            /// rejects it as zero.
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

            public PartialPaymentDetails Build()
            {
                ValidateRequestedAmount();

                return new PartialPaymentDetails(this);
            }

            private void ValidateRequestedAmount()
            {
                // Checks run in the order maximum, zero, negative. 100000000 fails the first
                // check, and -5 passes the first two and fails the third. 99999999.999999 itself
                // is accepted because the test is strictly greater.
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

        private PartialPaymentDetails(PartialPaymentDetails.Builder builder)
        {
            requestedAmount = builder.requestedAmount;
        }

        public decimal RequestedAmount
        {
            get { return requestedAmount; }
        }

        public override string ToString()
        {
            return "PartialPaymentDetails{" +
                   "requestedAmount=" + requestedAmount.ToString() +
                   "}";
        }
    }
}
