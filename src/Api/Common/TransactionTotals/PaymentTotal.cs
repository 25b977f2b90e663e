namespace Ixdara.Vim.Api.Common.TransactionTotals
{

    /// <summary>
    ///     Payment total.
    /// </summary>
    public class PaymentTotal
    {
        private readonly TransactionTotalType transactionTotalType;
        private readonly int transactionCount;
        private readonly decimal transactionAmount;

        /// <summary>
        ///     Payment total type.
        /// </summary>
        public TransactionTotalType TransactionTotalType => transactionTotalType;

        /// <summary>
        ///     Number of transactions performed.
        /// </summary>
        public int TransactionCount => transactionCount;

        /// <summary>
        ///     Transaction amounts in minor units.
        /// </summary>
        public decimal TransactionAmount => transactionAmount;

        /// <inheritdoc/>
        public override string ToString()
        {
            // Amount prints with its decimal scale as given, for example 1250 or 1250.00.
            return $"PaymentTotal{{transactionTotalType={transactionTotalType}, transactionCount={transactionCount}, transactionAmount={transactionAmount}}}";
        }

        /// <summary>
        /// No fields are checked; an unset builder yields count 0, amount 0 and the default total
        /// type.
        /// </summary>
        private PaymentTotal(Builder builder)
        {
            transactionTotalType = builder.transactionTotalType;
            transactionCount = builder.transactionCount;
            transactionAmount = builder.transactionAmount;
        }

        /// <summary>
        ///     Payment total builder.
        /// </summary>
        public class Builder
        {
            internal TransactionTotalType transactionTotalType;
            /// <summary>
            /// Any int is accepted, including negative values.
            /// </summary>
            internal int transactionCount;
            /// <summary>
            /// Stored in minor units, so 12.50 in major units is passed as 1250.
            /// </summary>
            internal decimal transactionAmount;

            /// <summary>
            ///     Set payment total type.
            /// </summary>
            /// <param name="val">transaction total type.</param>
            /// <returns>Builder</returns>
            public Builder TransactionTotalType(TransactionTotalType val)
            {
                transactionTotalType = val;
                return this;
            }

            /// <summary>
            ///     Set transaction count.
            /// </summary>
            /// <param name="val">transaction count.</param>
            /// <returns>Builder</returns>
            public Builder TransactionCount(int val)
            {
                transactionCount = val;
                return this;
            }

            /// <summary>
            ///     Set transaction amount.
            /// </summary>
            /// <param name="val">transaction amount.</param>
            /// <returns>Builder</returns>
            public Builder TransactionAmount(decimal val)
            {
                transactionAmount = val;
                return this;
            }

            /// <summary>
            ///     Builds payment total object from the builder.
            /// </summary>
            /// <returns>new PaymentTotal object.</returns>
            public PaymentTotal Build()
            {
                // No validation is done; every field keeps its default when not set.
                return new PaymentTotal(this);
            }
        }
    }
}
