/*
 * LogoutResponse holds only the required outcome of a logout.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class LogoutResponse
    {
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;
    }
}
