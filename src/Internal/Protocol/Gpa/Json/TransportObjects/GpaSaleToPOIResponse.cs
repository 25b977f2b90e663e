/*
 * Response body with one optional field per category, each matched by a case in the envelope's
 * response validation. There is no event field. A non-null LoginResponse is also what lets a
 * message through for a logged-out ECR.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects
{
    internal class GpaSaleToPOIResponse
    {
        public MessageHeader MessageHeader;
        public AdminResponse AdminResponse;
        public BalanceInquiryResponse BalanceInquiryResponse;
        public CardAcquisitionResponse CardAcquisitionResponse;
        public DiagnosisResponse DiagnosisResponse;
        public DisplayResponse DisplayResponse;
        public EnableServiceResponse EnableServiceResponse;
        public InputResponse InputResponse;
        public NexoLoginResponse LoginResponse;
        public LogoutResponse LogoutResponse;
        public GpaPaymentResponse PaymentResponse;
        public PrintResponse PrintResponse;
        public ReconciliationResponse ReconciliationResponse;
        public NexoReversalResponse ReversalResponse;
        public NexoTransactionStatusResponse TransactionStatusResponse;
    }
}
