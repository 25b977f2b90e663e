/*
 * LoyaltyResponse requires a Response and may carry sale data, POI data and a single loyalty
 * result.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class LoyaltyResponse
    {
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        [JsonProperty(PropertyName = "SaleData")]
        public SaleData SaleData;

        [JsonProperty(PropertyName = "POIData")]
        public POIData POIData;

        /// <summary>
        /// A single result here, whereas the payment response carries an array of loyalty results.
        /// </summary>
        [JsonProperty(PropertyName = "LoyaltyResult")]
        public LoyaltyResult LoyaltyResult;
    }
}
