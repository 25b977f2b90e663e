/*
 * Requests reconciliation of a given type, optionally limited to acquirers or a POI reconciliation
 * ID; the type defaults to Totals.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    using Common;
    internal class ReconciliationRequest
    {
        public ReconciliationType ReconciliationType;
        public string[] AcquirerID;
        public string POIReconciliationID;
    }
}
