namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Payment
{
    using Request.Payment;
    internal class Rebates
    {

        /// <summary>
        /// TotalRebate is text, not decimal like the item amounts below, so it passes through
        /// without numeric parsing.
        /// </summary>
        public string TotalRebate;
        public string RebateLabel;
        public SaleItemRebate[] SaleItemRebate;
    }

    internal class SaleItemRebate
    {
        /// <summary>
        /// int?, so an item without an ID stays null rather than 0.
        /// </summary>
        public int? ItemID;
        //specifies SKU or UPC for the item
        public string ProductCode;
        //can be UnitOfMeasure ("item") or volume, weight, or length-related measurements 
        public UnitOfMeasure? UnitOfMeasure;
        //amount of item purchased
        public decimal? Quantity;
        //total amount for item - UnitPrice times quantity
        public decimal? ItemAmount;
        //a label to identify the rebate (discount) applied to an item
        public string RebateLabel;
    }
}
