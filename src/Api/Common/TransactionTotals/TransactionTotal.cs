using System.Collections.Generic;
using Ixdara.Vim.Api.Common.PaymentInstrumentData;

namespace Ixdara.Vim.Api.Common.TransactionTotals
{

    /// <summary>
    ///     Transaction total.
    /// </summary>
    public class TransactionTotal
    {
        private readonly PaymentInstrumentType paymentInstrumentType;
        private readonly string hostReconciliationId;
        private readonly string cardBrand;
        private readonly CurrencyType? paymentCurrency;
        private readonly List<PaymentTotal> paymentTotals;

        /// <summary>
        ///     Payment instrument type.
        /// </summary>
        public PaymentInstrumentType PaymentInstrumentType => paymentInstrumentType;

        /// <summary>
        ///     Host Reconciliation ID.
        /// </summary>
        public string HostReconciliationId => hostReconciliationId;

        /// <summary>
        ///     Card brand.
        /// </summary>
        public string CardBrand => cardBrand;

        /// <summary>
        ///     Payment currency.
        /// </summary>
        public CurrencyType? PaymentCurrency => paymentCurrency;

        /// <summary>
        ///     Payment totals.
        /// </summary>
        public List<PaymentTotal> PaymentTotals => paymentTotals;

        /// <inheritdoc/>
        public override string ToString()
        {
            // string.Join calls ToString on each PaymentTotal, so each nested total prints in
            // full; an empty list prints as [].
            return $"TransactionTotal{{paymentInstrumentType={paymentInstrumentType}, hostReconciliationId='{hostReconciliationId}', cardBrand='{cardBrand}', paymentCurrency={paymentCurrency}, paymentTotals=[{string.Join(", ", paymentTotals)}]}}";
        }

        /// <summary>
        /// Only paymentTotals is defaulted; the other fields stay null or default when unset.
        /// </summary>
        private TransactionTotal(Builder builder)
        {
            paymentInstrumentType = builder.paymentInstrumentType;
            hostReconciliationId = builder.hostReconciliationId;
            cardBrand = builder.cardBrand;
            paymentCurrency = builder.paymentCurrency;
            // A null list becomes an empty one, so PaymentTotals and ToString never see null.
            paymentTotals = builder.paymentTotals ?? new List<PaymentTotal>(0);
        }

        /// <summary>
        ///     Transaction total builder.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// Not nullable, so an unset instrument type silently takes the enum default rather
            /// than failing.
            /// </summary>
            internal PaymentInstrumentType paymentInstrumentType;
            internal string hostReconciliationId;
            internal string cardBrand;
            internal CurrencyType? paymentCurrency;
            /// <summary>
            /// The caller's list is stored as is, not copied, so changes to it after Build show
            /// through PaymentTotals.
            /// </summary>
            internal List<PaymentTotal> paymentTotals;

            /// <summary>
            ///     Set payment instrument type.
            /// </summary>
            /// <param name="val">payment instrument type.</param>
            /// <returns>Builder</returns>
            public Builder PaymentInstrumentType(PaymentInstrumentType val)
            {
                paymentInstrumentType = val;
                return this;
            }

            /// <summary>
            ///     Set host reconciliation ID.
            /// </summary>
            /// <param name="val">host reconciliation ID.</param>
            /// <returns>Builder</returns>
            public Builder HostReconciliationId(string val)
            {
                hostReconciliationId = val;
                return this;
            }

            /// <summary>
            ///     Set card brand.
            /// </summary>
            /// <param name="val">payment brand.</param>
            /// <returns>Builder</returns>
            public Builder CardBrand(string val)
            {
                cardBrand = val;
                return this;
            }

            /// <summary>
            ///     Set payment currency type.
            /// </summary>
            /// <param name="val">payment currency type.</param>
            /// <returns>Builder</returns>
            public Builder PaymentCurrency(CurrencyType? val)
            {
                paymentCurrency = val;
                return this;
            }

            /// <summary>
            ///     Set payment totals.
            /// </summary>
            /// <param name="val">list of payment totals.</param>
            /// <returns>Builder</returns>
            public Builder PaymentTotals(List<PaymentTotal> val)
            {
                paymentTotals = val;
                return this;
            }

            /// <summary>
            ///     Build transaction total.
            /// </summary>
            /// <returns>Built transaction total object.</returns>
            public TransactionTotal Build()
            {
                // No fields are required; an empty builder builds.
                return new TransactionTotal(this);
            }
        }
    }
}
