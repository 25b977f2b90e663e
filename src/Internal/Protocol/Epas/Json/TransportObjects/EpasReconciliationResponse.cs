/*
 * Transport classes for a reconciliation response. The response requires a Response, the
 * reconciliation type, the POI reconciliation id and an array of TransactionTotals. Each
 * TransactionTotals requires a payment instrument type and may carry grouping keys: acquirer, card
 * brand, POI, sale, operator, shift, totals group and currency. It may also hold payment and
 * loyalty totals per transaction type. Payment totals require both count and amount; loyalty
 * totals keep them nullable.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class LoyaltyTotals
    {
        /// <summary>
        /// Required transaction type that this loyalty total belongs to.
        /// </summary>
        [JsonProperty(PropertyName = "TransactionType", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<TransactionType>))]
        public TransactionType TransactionType;

        /// <summary>
        /// Count and amount are optional here, unlike in PaymentTotals.
        /// </summary>
        [JsonProperty(PropertyName = "TransactionCount", NullValueHandling = NullValueHandling.Ignore)]
        public int? TransactionCount;

        [JsonProperty(PropertyName = "TransactionAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? TransactionAmount;
    }
    
    
    [JsonObject(MemberSerialization.OptIn)]
    internal class PaymentTotals
    {
        /// <summary>
        /// Required transaction type that this payment total belongs to.
        /// </summary>
        [JsonProperty(PropertyName = "TransactionType", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<TransactionType>))]
        public TransactionType TransactionType;

        /// <summary>
        /// Non-nullable and required, so every payment total in incoming JSON must carry a count.
        /// </summary>
        [JsonProperty(PropertyName = "TransactionCount", Required = Required.Always)]
        public int TransactionCount;

        /// <summary>
        /// Required decimal sum for this transaction type.
        /// </summary>
        [JsonProperty(PropertyName = "TransactionAmount", Required = Required.Always)]
        public decimal TransactionAmount;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class ReconciliationResponse
    {
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        /// <summary>
        /// Required type of reconciliation that was carried out.
        /// </summary>
        [JsonProperty(PropertyName = "ReconciliationType", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<ReconciliationType>))]
        public ReconciliationType ReconciliationType;

        /// <summary>
        /// Required identifier of this reconciliation on the POI side.
        /// </summary>
        [JsonProperty(PropertyName = "POIReconciliationID", Required = Required.Always)]
        public string POIReconciliationID;

        /// <summary>
        /// Required array. Incoming JSON must contain it with a non-null value, although it may be
        /// empty.
        /// </summary>
        [JsonProperty(PropertyName = "TransactionTotals", Required = Required.Always)]
        public TransactionTotals[] TransactionTotals;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class TransactionTotals
    {
        /// <summary>
        /// The only required member of a totals entry. All grouping keys below are optional.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentInstrumentType", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<PaymentInstrumentType>))]
        public PaymentInstrumentType PaymentInstrumentType;

        [JsonProperty(PropertyName = "AcquirerID", NullValueHandling = NullValueHandling.Ignore)]
        public string AcquirerID;

        /// <summary>
        /// Nullable error code, left out when the totals carry no error.
        /// </summary>
        [JsonProperty(PropertyName = "ErrorCondition", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(EpasCodeTransportConverter<ErrorCondition>))]
        public ErrorCondition? ErrorCondition;

        [JsonProperty(PropertyName = "HostReconciliationID", NullValueHandling = NullValueHandling.Ignore)]
        public string HostReconciliationID;

        [JsonProperty(PropertyName = "CardBrand", NullValueHandling = NullValueHandling.Ignore)]
        public string CardBrand;

        [JsonProperty(PropertyName = "POIID", NullValueHandling = NullValueHandling.Ignore)]
        public string POIID;

        [JsonProperty(PropertyName = "SaleID", NullValueHandling = NullValueHandling.Ignore)]
        public string SaleID;

        [JsonProperty(PropertyName = "OperatorID", NullValueHandling = NullValueHandling.Ignore)]
        public string OperatorID;

        [JsonProperty(PropertyName = "ShiftNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string ShiftNumber;

        [JsonProperty(PropertyName = "TotalsGroupID", NullValueHandling = NullValueHandling.Ignore)]
        public string TotalsGroupID;

        [JsonProperty(PropertyName = "PaymentCurrency", NullValueHandling = NullValueHandling.Ignore)]
        public string PaymentCurrency;

        /// <summary>
        /// Per-transaction-type payment totals, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentTotals", NullValueHandling = NullValueHandling.Ignore)]
        public PaymentTotals[] PaymentTotals;

        /// <summary>
        /// Nullable loyalty unit code, left out when absent.
        /// </summary>
        [JsonProperty(PropertyName = "LoyaltyUnit", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(EpasCodeTransportConverter<LoyaltyUnit>))]
        public LoyaltyUnit? LoyaltyUnit;

        [JsonProperty(PropertyName = "LoyaltyCurrency", NullValueHandling = NullValueHandling.Ignore)]
        public string LoyaltyCurrency;

        /// <summary>
        /// Per-transaction-type loyalty totals, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "LoyaltyTotals", NullValueHandling = NullValueHandling.Ignore)]
        public LoyaltyTotals[] LoyaltyTotals;
    }
}
