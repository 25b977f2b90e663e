/*
 * Root of a response: a header plus one field for each category body. MessageEnvelope chooses the
 * field to check from MessageHeader.MessageCategory and requires that field to be non-null. Other
 * body fields are not checked there, so any extra ones that are set do not affect validity. When
 * written, unset bodies are left out.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Account;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.BalanceInquiry;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Payment;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class SaleToPOIResponse
    {
        public MessageHeader MessageHeader;

        public AdminResponse AdminResponse;
        public AccountOperationSelectionResponse AccountOperationSelectionResponse;
        public AccountSelectionResponse AccountSelectionResponse;
        public BalanceInquiryResponse BalanceInquiryResponse;
        public CardAcquisitionResponse CardAcquisitionResponse;
        public DiagnosisResponse DiagnosisResponse;
        public DisplayResponse DisplayResponse;
        public EnableServiceResponse EnableServiceResponse;
        public InputResponse InputResponse;
        public LoginResponse LoginResponse;
        public LogoutResponse LogoutResponse;
        public PaymentResponse PaymentResponse;
        public PrintResponse PrintResponse;
        public ReconciliationResponse ReconciliationResponse;
        public ReversalResponse ReversalResponse;
        public TransactionStatusResponse TransactionStatusResponse;
        /// <summary>
        /// Carried as a plain string. Nothing shown reads it.
        /// </summary>
        public string SecurityTrailer;
    }
}
