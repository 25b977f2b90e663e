/*
 * EpasReversalRequest asks for a reversal of an earlier transaction. It requires sale data and a
 * reversal reason code, and may name the original transaction and a reversed amount.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class EpasReversalRequest
    {
        [JsonProperty(PropertyName = "SaleData", Required = Required.Always)]
        public SaleData SaleData;

        /// <summary>
        /// The original transaction reference has no null setting, so a null value follows the
        /// serializer's default.
        /// </summary>
        [JsonProperty(PropertyName = "OriginalPOITransaction")]
        public OriginalPOITransaction OriginalPOITransaction;

        /// <summary>
        /// Nullable amount, left out when null, so a request can name no amount at all.
        /// </summary>
        [JsonProperty(PropertyName = "ReversedAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? ReversedAmount;

        [JsonProperty(PropertyName = "ReversalReason", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<ReversalReason>))]
        public ReversalReason ReversalReason;
    }
}
