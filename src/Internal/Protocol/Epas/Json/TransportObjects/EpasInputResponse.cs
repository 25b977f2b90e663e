/*
 * InputResponse pairs a required OutputResult with a required InputResult. InputResult carries the
 * input device, the qualifier and the outcome, plus an optional Input holding what was actually
 * entered.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class InputResponse
    {
        /// <summary>
        /// OutputResult is the same class used in display responses, so it also requires device,
        /// qualifier and Response.
        /// </summary>
        [JsonProperty(PropertyName = "OutputResult", Required = Required.Always)]
        public OutputResult OutputResult;

        [JsonProperty(PropertyName = "InputResult", Required = Required.Always)]
        public InputResult InputResult;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class InputResult
    {
        [JsonProperty(PropertyName = "Device", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<Device>))]
        public Device Device;

        [JsonProperty(PropertyName = "InfoQualify", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<InfoQualify>))]
        public InfoQualify InfoQualify;

        /// <summary>
        /// Outcome of the input step. It is required even when no Input is present.
        /// </summary>
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        /// <summary>
        /// Left out when null. A response can report its outcome without carrying any entered data.
        /// </summary>
        [JsonProperty(PropertyName = "Input", NullValueHandling = NullValueHandling.Ignore)]
        public Input Input;
    }
}
