/*
 * Transaction section of GpaPaymentRequest, with its own amounts type.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects
{
    internal class GpaPaymentTransaction
    {
        public GpaAmountsReq AmountsReq;
        public OriginalPOITransaction OriginalPOITransaction;
        public TransactionConditions TransactionConditions;
        public SaleItem[] SaleItem;
    }
    
    internal class GpaAmountsReq
    {
        public string Currency;

        /// <summary>
        /// RequestedAmount and CashBackAmount are strings and are written as JSON strings exactly
        /// as given, while the decimal amounts pass through DecimalFormatConverter and are written
        /// as bare numbers.
        /// </summary>
        public string RequestedAmount;

        public string CashBackAmount;

        public decimal? TipAmount;

        public decimal? PaidAmount;

        public decimal? MinimumAmountToDeliver;

        public decimal? MaximumCashBackAmount;

        public decimal? MinimumSplitAmount;
    }
}
