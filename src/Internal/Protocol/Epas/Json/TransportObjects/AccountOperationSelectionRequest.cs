/*
 * Account operation selection request: account details, holding the account item, optional sale
 * items and past operation results, plus the operation currently in progress with its
 * POITransactionID.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class EpasAccountOperationSelectionRequest {
        public EpasAccountDetails AccountDetails;
        public CurrentAccountOperationResult CurrentAccountOperationResult;
    }

    internal class EpasAccountOperationResult {
        public AccountOperation AccountOperation;
        //Only one of PaymentResponse and ReversalResponse should be present
        public EpasPaymentResponse PaymentResponse;
        /// <summary>
        /// The payment and reversal responses are separate nullable fields, and nothing here
        /// enforces that only one is set.
        /// </summary>
        public EpasReversalResponse ReversalResponse;
    }

    internal class EpasAccountDetails {
        public AccountItem AccountItem;
        public SaleItem[] SaleItem; //Optional
        public EpasAccountOperationResult[] AccountOperationResult;
    }

    internal class CurrentAccountOperationResult {
        public AccountOperation AccountOperation;
        public TransactionIdentificationType POITransactionID;
    }
}
