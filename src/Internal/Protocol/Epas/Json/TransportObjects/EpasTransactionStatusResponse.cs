/*
 * EpasTransactionStatusResponse returns a required Response with an optional reference to the
 * queried message and an optional repeated copy of that message's response.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class EpasTransactionStatusResponse
    {
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        [JsonProperty(PropertyName = "MessageReference")]
        public MessageReference MessageReference;

        /// <summary>
        /// When present, the repeated response brings its own header and a body with one slot per
        /// response kind.
        /// </summary>
        [JsonProperty(PropertyName = "RepeatedMessageResponse")]
        public EpasRepeatedMessageResponse RepeatedMessageResponse;
    }
}
