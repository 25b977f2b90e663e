/*
 * Response body of a message, sent back to the sale system, with a header and one nullable field
 * per response type. When the envelope is checked, the header's MessageCategory selects the field
 * that must be present, and that field's Response must not be null.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoSaleToPOIResponse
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

    public NexoLoginResponse LoginResponse;

    public LogoutResponse LogoutResponse;

    public NexoPaymentResponse PaymentResponse;

    public PrintResponse PrintResponse;

    public ReconciliationResponse ReconciliationResponse;

    public NexoReversalResponse ReversalResponse;

    public NexoTransactionStatusResponse TransactionStatusResponse;
  }
}
