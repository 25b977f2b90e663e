/*
 * Request body: a header plus one optional field per message category, bound by name by Json.NET.
 * For incoming messages the envelope check requires the field matching the header's category,
 * which can only be Display, Input, Print or Event. The other fields are filled for outgoing
 * requests, such as the Abort request that the timeout handler sends. Login and reversal use the
 * Nexo types, and payment uses the GPA type.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects
{
    internal class GpaSaleToPOIRequest
    {
        public MessageHeader MessageHeader;
        public AbortRequest AbortRequest;
        public AdminRequest AdminRequest;
        public BalanceInquiryRequest BalanceInquiryRequest;
        public CardAcquisitionRequest CardAcquisitionRequest;
        public DiagnosisRequest DiagnosisRequest;
        public DisplayRequest DisplayRequest;
        public EnableServiceRequest EnableServiceRequest;
        public InputRequest InputRequest;
        public NexoLoginRequest LoginRequest;
        public LogoutRequest LogoutRequest;
        public GpaPaymentRequest PaymentRequest;
        public PrintRequest PrintRequest;
        public ReconciliationRequest ReconciliationRequest;
        public NexoReversalRequest ReversalRequest;
        public TransactionStatusRequest TransactionStatusRequest;
        public EventNotification EventNotification;
    }
}
