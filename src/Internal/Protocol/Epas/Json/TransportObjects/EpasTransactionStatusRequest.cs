/*
 * TransactionStatusRequest asks the terminal for the status of an earlier message, named by an
 * optional MessageReference and an optional receipt-reprint flag. MessageReference requires a
 * message category and a service id. The device, sale and POI ids are optional.
 */
using Newtonsoft.Json;
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class MessageReference
    {
        /// <summary>
        /// Nullable type, but required on read, so incoming JSON must carry a non-null category.
        /// </summary>
        [JsonProperty(PropertyName = "MessageCategory", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<MessageCategory>))]
        public MessageCategory? MessageCategory;

        /// <summary>
        /// Required service id. The Ignore setting only affects writing, so a null value on read
        /// still fails.
        /// </summary>
        [JsonProperty(PropertyName = "ServiceID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string ServiceID;

        [JsonProperty(PropertyName = "DeviceID", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceID;

        /// <summary>
        /// Optional references are left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "SaleID", NullValueHandling = NullValueHandling.Ignore)]
        public string SaleID;

        [JsonProperty(PropertyName = "POIID", NullValueHandling = NullValueHandling.Ignore)]
        public string POIID;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class TransactionStatusRequest
    {
        /// <summary>
        /// The reference has no null setting, so a null value follows the serializer's default.
        /// </summary>
        [JsonProperty(PropertyName = "MessageReference")]
        public MessageReference MessageReference;

        /// <summary>
        /// Nullable flag, left out when not set.
        /// </summary>
        [JsonProperty(PropertyName = "ReceiptReprintFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? ReceiptReprintFlag;
    }
}
