/*
 * Holds an account operation with optional detail records for a partial payment, reversal, refund
 * or receipt print; nothing here enforces which one matches.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Account
{
    using Common.Account;

    internal class AccountOperationData
    {
        public AccountOperation AccountOperation;
        public PartialPaymentDetails PartialPaymentDetails;
        public ReversalDetails ReversalDetails;
        public RefundDetails RefundDetails;
        public PrintReceiptDetails PrintReceiptDetails;
    }
}
