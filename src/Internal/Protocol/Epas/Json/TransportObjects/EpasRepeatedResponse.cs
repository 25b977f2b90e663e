/*
 * Transport classes for a repeated message response: a required header plus a required body. The
 * body has one optional slot each for loyalty, payment, reversal, stored-value, card-acquisition
 * and card-reader APDU responses, and the reader checks which slot is non-null. The APDU response
 * adds raw APDU data and optional card status words to a required Response.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class CardReaderAPDUResponse
    {
        /// <summary>
        /// Required outcome of the APDU exchange.
        /// </summary>
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        /// <summary>
        /// APDU data is kept as a string and has no null setting.
        /// </summary>
        [JsonProperty(PropertyName = "APDUData")]
        public string APDUData;

        /// <summary>
        /// Optional status words, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "CardStatusWords", NullValueHandling = NullValueHandling.Ignore)]
        public string CardStatusWords;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class EpasRepeatedMessageResponse
    {
        /// <summary>
        /// Required header of the repeated message.
        /// </summary>
        [JsonProperty(PropertyName = "MessageHeader", Required = Required.Always)]
        public MessageHeader MessageHeader;
        
        /// <summary>
        /// Required body, even though each of its slots may be absent.
        /// </summary>
        [JsonProperty(PropertyName = "RepeatedResponseMessageBody", Required = Required.Always)]
        public EpasRepeatedResponseMessageBody RepeatedResponseMessageBody;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class EpasRepeatedResponseMessageBody
    {
        /// <summary>
        /// Each slot has no Required or null setting, so absent slots deserialize as null.
        /// </summary>
        [JsonProperty(PropertyName = "LoyaltyResponse")]
        public LoyaltyResponse LoyaltyResponse;

        /// <summary>
        /// Reuses the same payment and reversal response classes as the live responses.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentResponse")]
        public EpasPaymentResponse PaymentResponse;

        [JsonProperty(PropertyName = "ReversalResponse")]
        public EpasReversalResponse ReversalResponse;

        [JsonProperty(PropertyName = "StoredValueResponse")]
        public StoredValueResponse StoredValueResponse;

        [JsonProperty(PropertyName = "CardAcquisitionResponse")]
        public CardAcquisitionResponse CardAcquisitionResponse;

        [JsonProperty(PropertyName = "CardReaderAPDUResponse")]
        public CardReaderAPDUResponse CardReaderAPDUResponse;
    }
}
