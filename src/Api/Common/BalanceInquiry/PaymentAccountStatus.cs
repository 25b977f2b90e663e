/*
 * Immutable snapshot of a payment account's balance: the payment instrument data, the current
 * balance and the currency, built through a chained Builder. Build copies the fields without any
 * checks. Unset values therefore stay at their defaults: null instrument data, a zero balance and
 * the default value of CurrencyType.
 */
using Ixdara.Vim.Api.Common.PaymentInstrumentData;

namespace Ixdara.Vim.Api.Common.BalanceInquiry
{
    /// <summary>
    /// Payment account status
    /// </summary>
    public class PaymentAccountStatus
    {
        private readonly PaymentInstrumentData.PaymentInstrumentData paymentInstrumentData;
        /// <summary>
        /// A zero or negative balance is stored as given.
        /// </summary>
        private readonly decimal currentBalance;

        private readonly CurrencyType currency;

        public PaymentInstrumentData.PaymentInstrumentData PaymentInstrumentData
        {
            get { return paymentInstrumentData; }
        }

        public decimal CurrentBalance
        {
            get { return currentBalance; }
        }

        /// <summary>
        /// The property is named CurrencyType, while the builder setter and ToString call the same
        /// value currency.
        /// </summary>
        public CurrencyType CurrencyType
        {
            get { return currency; }
        }

        public override string ToString()
        {
            return "PaymentAccountStatus{" +
                "paymentInstrumentData=" + paymentInstrumentData +
                ", currentBalance=" + currentBalance +
                ", currency=" + currency +
                '}';
        }
        
        private PaymentAccountStatus(Builder builder)
        {
            // The instrument data is stored as the same instance the builder received.
            paymentInstrumentData = builder.paymentInstrumentData;
            currentBalance = builder.currentBalance;
            currency = builder.currency;
        }

        public class Builder
        {
            internal PaymentInstrumentData.PaymentInstrumentData paymentInstrumentData;
            internal decimal currentBalance;
            internal CurrencyType currency;

            public Builder()
            {
            }

            public Builder PaymentInstrumentData(PaymentInstrumentData.PaymentInstrumentData val)
            {
                paymentInstrumentData = val;
                return this;
            }

            public Builder CurrentBalance(decimal val)
            {
                currentBalance = val;
                return this;
            }

            public Builder Currency(CurrencyType val)
            {
                currency = val;
                return this;
            }
        

            public PaymentAccountStatus Build()
            {
                return new PaymentAccountStatus(this);
            }
        }
    }
}
