/*
 * Transport classes for a stored-value response. The response requires a Response and may carry
 * sale data, POI data and a StoredValueResult. When present, the result requires transaction type,
 * product code, EAN/UPC, item amount and account status, and adds an optional currency and host
 * transaction id.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class StoredValueAccountStatus
    {
        /// <summary>
        /// Required account identifier.
        /// </summary>
        [JsonProperty(PropertyName = "StoredValueAccountID", Required = Required.Always)]
        public StoredValueAccountID StoredValueAccountID;

        /// <summary>
        /// Optional current value, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "CurrentValue", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? CurrentValue;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class StoredValueResponse
    {
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        [JsonProperty(PropertyName = "SaleData")]
        public SaleData SaleData;

        [JsonProperty(PropertyName = "POIData")]
        public POIData POIData;

        [JsonProperty(PropertyName = "StoredValueResult")]
        public StoredValueResult StoredValueResult;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class StoredValueResult
    {
        [JsonProperty(PropertyName = "StoredValueTransactionType", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<StoredValueTransactionType>))]
        public StoredValueTransactionType StoredValueTransactionType;

        /// <summary>
        /// Product code and EAN/UPC are required strings.
        /// </summary>
        [JsonProperty(PropertyName = "ProductCode", Required = Required.Always)]
        public string ProductCode;

        [JsonProperty(PropertyName = "EanUpc", Required = Required.Always)]
        public string EanUpc;

        /// <summary>
        /// Nullable type, but Required.Always makes a missing or null amount a deserialization
        /// error.
        /// </summary>
        [JsonProperty(PropertyName = "ItemAmount", Required = Required.Always)]
        public decimal? ItemAmount;

        [JsonProperty(PropertyName = "Currency", NullValueHandling = NullValueHandling.Ignore)]
        public string Currency;

        /// <summary>
        /// Required account status, which in turn requires the account id.
        /// </summary>
        [JsonProperty(PropertyName = "StoredValueAccountStatus", Required = Required.Always)]
        public StoredValueAccountStatus StoredValueAccountStatus;

        /// <summary>
        /// Optional host transaction id, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "HostTransactionID", NullValueHandling = NullValueHandling.Ignore)]
        public string HostTransactionID;
    }
}
