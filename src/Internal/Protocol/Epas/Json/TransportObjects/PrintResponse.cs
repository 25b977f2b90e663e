/*
 * PrintResponse requires both the document qualifier of the printed document and the outcome
 * Response.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class PrintResponse
    {
        [JsonProperty(PropertyName = "DocumentQualifier", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<DocumentQualifier>))]
        public DocumentQualifier DocumentQualifier;

        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;
    }
}
