/*
 * ReconciliationRequest asks the terminal for a reconciliation of the required type. It may be
 * limited to a list of acquirers or refer to an earlier POI reconciliation id.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class ReconciliationRequest
    {
        [JsonProperty(PropertyName = "ReconciliationType", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<ReconciliationType>))]
        public ReconciliationType ReconciliationType;

        /// <summary>
        /// Acquirer ids and the reconciliation id are left out when null, so an unrestricted
        /// request sends only the type.
        /// </summary>
        [JsonProperty(PropertyName = "AcquirerID", NullValueHandling = NullValueHandling.Ignore)]
        public string[] AcquirerID;

        [JsonProperty(PropertyName = "POIReconciliationID", NullValueHandling = NullValueHandling.Ignore)]
        public string POIReconciliationID;
    }
}
