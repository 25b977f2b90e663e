/*
 * Request message made of a header plus one nullable body field per category.
 * EpasMessageEnvelope.IsValid looks at the body matching MessageHeader.MessageCategory. Under the
 * converter's null-ignoring settings, only the bodies that are set appear in the JSON.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class EpasSaleToPOIRequest {
        public MessageHeader MessageHeader;
        public AbortRequest AbortRequest;
        public EpasAccountOperationSelectionRequest AccountOperationSelectionRequest;
        public AccountSelectionRequest AccountSelectionRequest;
        public AdminRequest AdminRequest;
        public BalanceInquiryRequest BalanceInquiryRequest;
        public CardAcquisitionRequest CardAcquisitionRequest;
        public DiagnosisRequest DiagnosisRequest;
        public DisplayRequest DisplayRequest;
        public EnableServiceRequest EnableServiceRequest;
        public InputRequest InputRequest;
        public EpasLoginRequest LoginRequest;
        public LogoutRequest LogoutRequest;
        public EpasPaymentRequest PaymentRequest;
        public PrintRequest PrintRequest;
        public ReconciliationRequest ReconciliationRequest;
        public EpasReversalRequest ReversalRequest;
        public TransactionStatusRequest TransactionStatusRequest;
        public EventNotification EventNotification;
        /// <summary>
        /// Kept as a plain string and omitted from the JSON when null.
        /// </summary>
        public string SecurityTrailer; //Optional
    }
}
