/*
 * Points back to an earlier POI transaction by transaction, sale and POI identifiers, with an
 * optional approval code and card-data reuse flag.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Payment
{
    using Common;
    internal class OriginalPOITransaction
    {
        public TransactionIdentificationType POITransactionID;
        public string SaleID;
        public string POIID;
        public bool? ReuseCardDataFlag;
        public string ApprovalCode;
    }
}
