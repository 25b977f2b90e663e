/*
 * Acts as the envelope for a sale-to-POI message: a MessageHeader, one slot for each request kind,
 * an event notification slot and a security trailer string. Nothing in the class ties
 * MessageHeader.MessageCategory to the populated slot, so the code that builds a message keeps the
 * two consistent.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{

    using Common;
    using TransportObjects.Request.Account;
    using TransportObjects.Request.BalanceInquiry;
    using TransportObjects.Request.Payment;
    using Response;
    internal class SaleToPOIRequest
    {
        public MessageHeader MessageHeader;
        public AbortRequest AbortRequest;
        public AccountOperationSelectionRequest AccountOperationSelectionRequest;
        public AccountSelectionRequest AccountSelectionRequest;
        public AdminRequest AdminRequest;
        public BalanceInquiryRequest BalanceInquiryRequest;
        public CardAcquisitionRequest CardAcquisitionRequest;
        public DiagnosisRequest DiagnosisRequest;
        public DisplayRequest DisplayRequest;
        public EnableServiceRequest EnableServiceRequest;
        public InputRequest InputRequest;
        public LoginRequest LoginRequest;
        public LogoutRequest LogoutRequest;
        public PaymentRequest PaymentRequest;
        public PrintRequest PrintRequest;
        public ReconciliationRequest ReconciliationRequest;
        public ReversalRequest ReversalRequest;
        public TransactionStatusRequest TransactionStatusRequest;
        /// <summary>
        /// Unlike the request types, EventNotification comes from the Response namespace imported
        /// above.
        /// </summary>
        public EventNotification EventNotification;

        public string SecurityTrailer;
    }
}
