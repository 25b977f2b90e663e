/*
 * Identifies a transaction on the POI side together with its reconciliation ID.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Payment
{
    using Common;
    internal class POIData
    {
        public TransactionIdentificationType POITransactionID;
        public string POIReconciliationID;
    }
}
