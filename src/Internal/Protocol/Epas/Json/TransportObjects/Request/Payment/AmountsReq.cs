namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Payment
{
    /// <summary>
    /// decimal keeps amounts exact: 0.10 + 0.20 is exactly 0.30, which double cannot promise.
    /// Newtonsoft.Json writes them with a '.' decimal point whatever the culture.
    /// </summary>
    internal class AmountsReq
    {
        /// <summary>
        /// Mandatory: The ISO 4217 currency code 
        /// </summary>
        public string Currency;
        /// <summary>
        /// Mandatory: The amount that is requested to be paid to the Sale for the specified SaleItems. 
        /// </summary>
        public decimal? RequestedAmount;
        /// <summary>
        /// Mandatory: Cash back amount requested by the customer. 0.0 or None to explicitly state that no cashback is requested. 
        /// </summary>
        public decimal? CashBackAmount;
        /// <summary>
        /// Nullable like the rest, so no tip stays distinct from a tip of zero.
        /// </summary>
        public decimal? TipAmount;
        
        /// <summary>
        /// Mandatory: This amount is required, but MAY be zero indicating no amount was paid by this instrument. 
        /// </summary>
        public decimal? PaidAmount;

        public decimal? MinimumAmountToDeliver;
        public decimal? MaximumAmountToDeliver;
        public decimal? MaximumCashBackAmount;
        public decimal? MinimumSplitAmount;
    }
}
