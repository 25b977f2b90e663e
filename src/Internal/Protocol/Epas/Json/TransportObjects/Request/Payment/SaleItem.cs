/*
 * Describes one purchased item with its identifiers, unit, quantity, prices and tax, each
 * optional, plus an item status record.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Payment
{
    internal class SaleItem
    {
        public int? ItemID;
        //specifies SKU or UPC for the item
        public string ProductCode;
        public string EanUpc;
        public UnitOfMeasure? UnitOfMeasure;
        public decimal? Quantity;
        public decimal? UnitPrice;
        /// <summary>
        /// Stored on its own; the class does not derive it from UnitPrice and Quantity.
        /// </summary>
        public decimal? ItemAmount;
        public string TaxCode;
        public string SaleChannel;
        public string AdditionalProductInfo;

        public _vf_ItemStatus _vf_ItemStatus;
    }
}
