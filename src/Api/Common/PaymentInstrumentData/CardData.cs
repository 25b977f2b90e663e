/*
 * Immutable card details: brand, masked PAN, entry mode, an optional numeric country code and a
 * SensitiveCardData object, assembled through a chained Builder. Build does no checks, so every
 * reference field may be null. An unset entry mode takes the default value of EntryModeType. The
 * card country code is a nullable int, so "not provided" stays distinct from 0.
 */
using Ixdara.Vim.Api.Common.SensitiveCardData;

namespace Ixdara.Vim.Api.Common.PaymentInstrumentData
{
    /// <summary>
    /// Data specific for card instruments.
    /// </summary>
    public class CardData
    {
        private readonly string paymentBrand;
        private readonly string maskedPan;
        private readonly EntryModeType entryMode;
        /// <summary>
        /// Null means the country code was not provided, and ToString prints it as empty text.
        /// </summary>
        private readonly int? cardCountryCode;
        private readonly SensitiveCardData.SensitiveCardData sensitiveCardData;

        public string PaymentBrand
        {
            get { return paymentBrand; }
        }

        public string MaskedPan
        {
            get { return maskedPan; }
        }

        public EntryModeType EntryMode
        {
            get { return entryMode; }
        }

        public int? CardCountryCode
        {
            get { return cardCountryCode; }
        }

        public SensitiveCardData.SensitiveCardData SensitiveCardData
        {
            get { return sensitiveCardData; }
        }

        private CardData(Builder builder)
        {
            paymentBrand = builder.paymentBrand;
            maskedPan = builder.maskedPan;
            entryMode = builder.entryMode;
            cardCountryCode = builder.cardCountryCode;
            sensitiveCardData = builder.sensitiveCardData;
        }

        public override string ToString()
        {
            // The sensitive data is included through its own ToString, so SensitiveCardData
            // decides what appears here.
            return "CardData{" +
                   "paymentBrand='" + paymentBrand + '\'' +
                   ", maskedPan='" + maskedPan + '\'' +
                   ", entryMode=" + entryMode +
                   ", cardCountryCode=" + cardCountryCode +
                   ", sensitiveCardData=" + sensitiveCardData +
                   '}';
        }

        public class Builder
        {
            internal string paymentBrand;
            internal string maskedPan;
            internal EntryModeType entryMode;
            internal int? cardCountryCode;
            internal SensitiveCardData.SensitiveCardData sensitiveCardData;

            public Builder()
            {
            }

            public Builder PaymentBrand(string val)
            {
                paymentBrand = val;
                return this;
            }

            public Builder MaskedPan(string val)
            {
                maskedPan = val;
                return this;
            }

            public Builder EntryMode(EntryModeType val)
            {
                entryMode = val;
                return this;
            }

            /// <summary>
            /// Because the setter takes int?, passing null clears a country code set earlier on the
            /// same builder.
            /// </summary>
            public Builder CardCountryCode(int? val)
            {
                cardCountryCode = val;
                return this;
            }

            public Builder SensitiveCardData(SensitiveCardData.SensitiveCardData val)
            {
                sensitiveCardData = val;
                return this;
            }

            public CardData Build()
            {
                return new CardData(this);
            }
        }
    }
}
