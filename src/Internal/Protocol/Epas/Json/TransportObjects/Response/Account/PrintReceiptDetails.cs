/*
 * Identifies which receipt to print by sale transaction ID and original POI transaction.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Account
{
    using Common;
    using Request.Payment;

    internal class PrintReceiptDetails
    {
        public TransactionIdentificationType SaleTransactionID;
        public OriginalPOITransaction OriginalPOITransaction;
    }
}
