namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Payment
{
    /// <summary>
    /// Values are implicit and follow declaration order, so Item is 5; inserting a member shifts
    /// every later value.
    /// </summary>
    internal enum UnitOfMeasure
    {
        Centimeter,
        Feet,
        Foot,
        Gallon,
        Inch,
        Item,
        Kilogram,
        Kilometer,
        Liter,
        Meter,
        Milligram,
        Milliliter,
        Millimeter,
        Miles,
        NotApplicable,
        Ounce,
        Pound,
        PoundC023W19E,
        PoundXFRW19YD,
        Quart,
        Yard
    }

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
        /// Nothing here ties ItemAmount to Quantity times UnitPrice; whoever fills the item keeps
        /// them consistent.
        /// </summary>
        public decimal? ItemAmount;
        public string TaxCode;
        public string SaleChannel;
        public string AdditionalProductInfo;

        public _vf_ItemStatus _vf_ItemStatus;
    }
}
