/*
 * Immutable description of a non-card payment: the brand name, the entry mode and the provider's
 * transaction id, built through a chained Builder. Build copies the values without checks, so the
 * brand and the transaction id may be null. An unset entry mode takes the default value of
 * EntryModeType. PaymentInstrumentData holds an instance of this as an optional companion to
 * CardData.
 */
namespace Ixdara.Vim.Api.Common.PaymentInstrumentData
{
    /// <summary>
    /// Data specific for alternative payment instruments.
    /// </summary>
    public class AlternativePaymentData
    {
        private readonly string alternativePaymentBrand;
        private readonly EntryModeType entryMode;
        private readonly TransactionId providerTransactionId;

        public string AlternativePaymentBrand
        {
            get { return alternativePaymentBrand; }
        }

        public EntryModeType EntryMode
        {
            get { return entryMode; }
        }

        public TransactionId ProviderTransactionId
        {
            get { return providerTransactionId; }
        }

        private AlternativePaymentData(Builder builder)
        {
            alternativePaymentBrand = builder.alternativePaymentBrand;
            entryMode = builder.entryMode;
            providerTransactionId = builder.providerTransactionId;
        }

        public override string ToString()
        {
            // The provider transaction id prints through TransactionId's own ToString.
            return "AlternativePaymentData{" +
                "alternativePaymentBrand='" + alternativePaymentBrand + '\'' +
                ", entryMode=" + entryMode +
                ", providerTransactionId=" + providerTransactionId +
                '}';
        }

        public class Builder
        {
            internal string alternativePaymentBrand;
            internal EntryModeType entryMode;
            internal TransactionId providerTransactionId;

            public Builder()
            {
            }

            public Builder AlternativePaymentBrand(string val)
            {
                alternativePaymentBrand = val;
                return this;
            }

            public Builder EntryMode(EntryModeType val)
            {
                entryMode = val;
                return this;
            }

            public Builder ProviderTransactionId(TransactionId val)
            {
                providerTransactionId = val;
                return this;
            }

            public AlternativePaymentData Build()
            {
                return new AlternativePaymentData(this);
            }
        }
    }
}
