/*
 * Describes the instrument used for a payment: a required instrument type plus optional card data
 * and alternative payment data. The builder keeps the type nullable, so Build can detect that it
 * was never set and throw ArgumentException. The private constructor then unwraps it. Neither the
 * card data nor the alternative payment data is checked against the type, so both, one or neither
 * may be present.
 */
using System;

namespace Ixdara.Vim.Api.Common.PaymentInstrumentData
{
    /// <summary>
    /// Payment instrument data.
    /// </summary>
    public class PaymentInstrumentData
    {
        private readonly PaymentInstrumentType paymentInstrumentType;
        private readonly CardData cardData;
        private readonly AlternativePaymentData alternativePaymentData;

        public PaymentInstrumentType PaymentInstrumentType
        {
            get { return paymentInstrumentType; }
        }

        public CardData CardData
        {
            get { return cardData; }
        }

        public AlternativePaymentData AlternativePaymentData
        {
            get { return alternativePaymentData; }
        }

        public override string ToString()
        {
            return "PaymentInstrumentData{" +
                "paymentInstrumentType=" + paymentInstrumentType +
                ", cardData=" + cardData +
                ", alternativePaymentData=" + alternativePaymentData +
                '}';
        }

        private PaymentInstrumentData(Builder builder)
        {
            // This is never null here, because Build validates the type before calling this
            // constructor.
            paymentInstrumentType = builder.paymentInstrumentType.Value;
            cardData = builder.cardData;
            alternativePaymentData = builder.alternativePaymentData;
        }

        public class Builder
        {
            internal PaymentInstrumentType? paymentInstrumentType;
            internal CardData cardData;
            internal AlternativePaymentData alternativePaymentData;

            public Builder()
            {
            }

            public Builder PaymentInstrumentType(PaymentInstrumentType val)
            {
                paymentInstrumentType = val;
                return this;
            }

            public Builder CardData(CardData val)
            {
                cardData = val;
                return this;
            }

            public Builder AlternativePaymentData(AlternativePaymentData val)
            {
                alternativePaymentData = val;
                return this;
            }

            /// <summary>
            /// Only the type is validated, so calling Build without PaymentInstrumentType(...)
            /// throws.
            /// </summary>
            public PaymentInstrumentData Build()
            {
                ValidatePaymentInstrumentType();
                return new PaymentInstrumentData(this);
            }

            private void ValidatePaymentInstrumentType()
            {
                if (paymentInstrumentType == null)
                {
                    throw new ArgumentException("Payment instrument type is required.");
                }
            }
        }
    }
}
