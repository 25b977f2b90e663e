/*
 * EpasReversalResponse is the terminal's answer to a reversal. It requires a Response and may
 * carry sale and POI data, the reversed amount, acquirer transaction ids and receipts.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class EpasReversalResponse
    {
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        [JsonProperty(PropertyName = "SaleData")]
        public SaleData SaleData;

        [JsonProperty(PropertyName = "POIData")]
        public POIData POIData;

        /// <summary>
        /// Optional reversed amount, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "ReversedAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? ReversedAmount;

        /// <summary>
        /// The JSON name ReversalAcquirerData is mapped to _vf_ReversalAcquirerData, which holds
        /// the new and the original acquirer transaction ids.
        /// </summary>
        [JsonProperty(PropertyName = "ReversalAcquirerData", NullValueHandling = NullValueHandling.Ignore)]
        public _vf_ReversalAcquirerData _vf_ReversalAcquirerData;

        /// <summary>
        /// Receipts use the same PaymentReceipt class as payment responses.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentReceipt", NullValueHandling = NullValueHandling.Ignore)]
        public PaymentReceipt[] PaymentReceipt;
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class _vf_ReversalAcquirerData
    {
        /// <summary>
        /// Neither id has a Required or null setting, so either can be absent on read.
        /// </summary>
        [JsonProperty(PropertyName = "AcquirerTransactionID")]
        public TransactionIdentificationType AcquirerTransactionID;

        [JsonProperty(PropertyName = "OriginalAcquirerTransactionID")]
        public TransactionIdentificationType OriginalAcquirerTransactionID;
    }
}
