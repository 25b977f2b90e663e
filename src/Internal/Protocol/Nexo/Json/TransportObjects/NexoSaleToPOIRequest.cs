/*
 * Request body of a message from the sale system to the POI. The header comes first, followed by
 * one nullable field per message type. The header's MessageCategory decides which field
 * NexoMessageEnvelope expects to find set. Fields left null are dropped from the JSON when
 * written.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoSaleToPOIRequest
  {
    public MessageHeader MessageHeader;

    public AbortRequest AbortRequest;

    public NexoAccountOperationSelectionRequest AccountOperationSelectionRequest;

    public AccountSelectionRequest AccountSelectionRequest;

    public AdminRequest AdminRequest;

    public BalanceInquiryRequest BalanceInquiryRequest;

    public CardAcquisitionRequest CardAcquisitionRequest;

    public DiagnosisRequest DiagnosisRequest;

    public DisplayRequest DisplayRequest;

    public EnableServiceRequest EnableServiceRequest;

    public InputRequest InputRequest;

    public NexoLoginRequest LoginRequest;

    public LogoutRequest LogoutRequest;

    public NexoPaymentRequest PaymentRequest;

    public PrintRequest PrintRequest;

    public ReconciliationRequest ReconciliationRequest;

    public NexoReversalRequest ReversalRequest;

    public TransactionStatusRequest TransactionStatusRequest;

    public EventNotification EventNotification;
  }
}
