/*
 * Payment request body: sale data and the payment transaction, plus optional payment data and
 * loyalty data. The transaction holds the requested amounts, an optional link to an original POI
 * transaction and the sale items.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class EpasPaymentRequest {
        public SaleData SaleData;
        public PaymentTransaction PaymentTransaction;
        public PaymentData PaymentData; //Optional
        public LoyaltyData[] LoyaltyData; //Optional
    }

    internal class PaymentData {
        public PaymentType? PaymentType;
        public bool? SplitPaymentFlag;
        public TransactionIdentificationType CardAcquisitionReference;
        public PaymentInstrumentData PaymentInstrumentData;
    }

    /// <summary>
    /// Each amount is a decimal?, written by DecimalFormatConverter as a raw invariant number
    /// (10.50m becomes 10.50) and omitted when null.
    /// </summary>
    internal class AmountsReq {
        public string Currency;
        public decimal? RequestedAmount;
        public decimal? CashBackAmount;//Optional
        public decimal? TipAmount;  //Optional
        public decimal? PaidAmount; //Optional
        public decimal? MinimumAmountToDeliver; //Optional
        public decimal? MaximumCashBackAmount; //Optional
        public decimal? MinimumSplitAmount; //Optional
    }

    internal class PaymentTransaction {
        public AmountsReq AmountsReq;
        public OriginalPOITransaction OriginalPOITransaction; //Optional
        public TransactionConditions TransactionConditions; //Optional
        public SaleItem[] SaleItem;
    }

    /// <summary>
    /// Points to an earlier transaction through its POITransactionID, SaleID and POIID, optionally
    /// with an approval code and a flag for reusing card data.
    /// </summary>
    internal class OriginalPOITransaction {
        public TransactionIdentificationType POITransactionID;
        public string SaleID;
        public string POIID;
        public bool? ReuseCardDataFlag; //Optional
        public string ApprovalCode; //Optional
    }

    internal class SaleItem {
        /// <summary>
        /// ItemID and Quantity are nullable though not marked optional, so unset values are dropped
        /// rather than sent as 0.
        /// </summary>
        public int? ItemID;
        public string ProductCode; //Optional
        public string EanUpc; //Optional
        public UnitOfMeasure? UnitOfMeasure; //Optional
        public decimal? Quantity;
        public decimal? UnitPrice; //Optional
        public decimal? ItemAmount; //Optional
        public string TaxCode; //Optional
        public string SaleChannel; //Optional
        public string AdditionalProductInfo; //Optional
        public _vf_ItemStatus _vf_ItemStatus; //Optional
    }
}
