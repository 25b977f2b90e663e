/*
 * Transport classes for an event notification sent by the terminal. The timestamp and the event
 * code are required. All other fields are optional and left out when null. The JSON member
 * EventData is mapped to _vf_EventData, which carries an optional barcode and account search
 * criteria.
 */
using Newtonsoft.Json;
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class EventNotification
    {
        /// <summary>
        /// Required timestamp, read by Json.NET from the JSON date value into a DateTime.
        /// </summary>
        [JsonProperty(PropertyName = "TimeStamp", Required = Required.Always)]
        public DateTime TimeStamp;

        [JsonProperty(PropertyName = "EventToNotify", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<EventToNotify>))]
        public EventToNotify EventToNotify;

        /// <summary>
        /// Free-text details and the rejected message are kept as plain strings, without further
        /// parsing.
        /// </summary>
        [JsonProperty(PropertyName = "EventDetails", NullValueHandling = NullValueHandling.Ignore)]
        public string EventDetails;

        [JsonProperty(PropertyName = "RejectedMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string RejectedMessage;

        /// <summary>
        /// Nullable so that a missing flag (null) can be told apart from an explicit false.
        /// </summary>
        [JsonProperty(PropertyName = "MaintenanceRequiredFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? MaintenanceRequiredFlag;
        
        /// <summary>
        /// Read from the JSON name DisplayOutput.
        /// </summary>
        [JsonProperty(PropertyName = "DisplayOutput", NullValueHandling = NullValueHandling.Ignore)]
        public DisplayOutput[] DisplayOutput;

        /// <summary>
        /// The JSON name EventData differs from the field name; the attribute, not the field name,
        /// decides the mapping.
        /// </summary>
        [JsonProperty(PropertyName = "EventData", NullValueHandling = NullValueHandling.Ignore)]
        public _vf_EventData _vf_EventData;
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class _vf_EventData
    {
        /// <summary>
        /// Both members are optional and dropped from written JSON when null.
        /// </summary>
        [JsonProperty(PropertyName = "OutputBarcode", NullValueHandling = NullValueHandling.Ignore)]
        public OutputBarcode OutputBarcode;

        [JsonProperty(PropertyName = "AccountSearchCriteria", NullValueHandling = NullValueHandling.Ignore)]
        public AccountSearchCriteria AccountSearchCriteria;
    }
}
