/*
 * Reconciliation response body: the result, reconciliation type, POI reconciliation id, and an
 * array of TransactionTotals. Each TransactionTotals entry groups totals by payment instrument,
 * acquirer, brand, POI, sale, operator, shift or group id. Each group lists payment totals and
 * loyalty totals per transaction type.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class LoyaltyTotals
    {
        public TransactionType TransactionType; //Tier does not exist in our implementation, unlike specified in EPAS
        public int? TransactionCount;
        public decimal? TransactionAmount;
    }

    internal class PaymentTotals
    {
        public TransactionType TransactionType;
        /// <summary>
        /// Count and amount are not nullable, so absent values parse as 0, and these fields are
        /// always written, unlike the nullable fields in LoyaltyTotals.
        /// </summary>
        public int TransactionCount;
        public decimal TransactionAmount;
    }

    internal class ReconciliationResponse
    {
        public Response Response;

        //Additional information returned in the response
        public ReconciliationType ReconciliationType;
        public string POIReconciliationID;

        public TransactionTotals[] TransactionTotals;
    }

    internal class TransactionTotals
    {
        public PaymentInstrumentType PaymentInstrumentType;
        public string AcquirerID;
        /// <summary>
        /// Null unless the terminal reports an error for this group.
        /// </summary>
        public ErrorCondition? ErrorCondition;
        public string HostReconciliationID;
        public string CardBrand;
        public string POIID;
        public string SaleID;
        public string OperatorID;
        public string ShiftNumber;
        public string TotalsGroupID;
        public string PaymentCurrency;
        public PaymentTotals[] PaymentTotals;
        public LoyaltyUnit? LoyaltyUnit;
        public string LoyaltyCurrency;
        public LoyaltyTotals[] LoyaltyTotals;
    }
}
