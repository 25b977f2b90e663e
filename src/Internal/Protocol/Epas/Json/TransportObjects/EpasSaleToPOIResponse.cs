/*
 * EpasSaleToPOIResponse is the response side of the message envelope. It holds a required
 * MessageHeader and one optional slot per response kind; each slot is null when absent.
 * EpasMessageHandler reads MessageHeader.SaleID to find the session and treats a non-null
 * LoginResponse as a login response.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class EpasSaleToPOIResponse
    {
        /// <summary>
        /// Required header. Its SaleID selects the ECR session for the whole response.
        /// </summary>
        [JsonProperty(PropertyName = "MessageHeader", Required = Required.Always)]
        public MessageHeader MessageHeader;

        [JsonProperty(PropertyName = "AdminResponse")]
        public AdminResponse AdminResponse;

        [JsonProperty(PropertyName = "AccountOperationSelectionResponse")]
        public AccountOperationSelectionResponse AccountOperationSelectionResponse;

        [JsonProperty(PropertyName = "AccountSelectionResponse")]
        public AccountSelectionResponse AccountSelectionResponse;

        [JsonProperty(PropertyName = "BalanceInquiryResponse")]
        public BalanceInquiryResponse BalanceInquiryResponse;
        
        [JsonProperty(PropertyName = "CardAcquisitionResponse")]
        public CardAcquisitionResponse CardAcquisitionResponse;

        [JsonProperty(PropertyName = "DiagnosisResponse")]
        public DiagnosisResponse DiagnosisResponse;

        [JsonProperty(PropertyName = "DisplayResponse")]
        public DisplayResponse DisplayResponse;

        [JsonProperty(PropertyName = "EnableServiceResponse")]
        public EnableServiceResponse EnableServiceResponse;

        [JsonProperty(PropertyName = "InputResponse")]
        public InputResponse InputResponse;

        /// <summary>
        /// Its presence alone lets the message through for a logged-out ECR.
        /// </summary>
        [JsonProperty(PropertyName = "LoginResponse")]
        public EpasLoginResponse LoginResponse;

        [JsonProperty(PropertyName = "LogoutResponse")]
        public LogoutResponse LogoutResponse;

        [JsonProperty(PropertyName = "PaymentResponse")]
        public EpasPaymentResponse PaymentResponse;

        [JsonProperty(PropertyName = "PrintResponse")]
        public PrintResponse PrintResponse;

        [JsonProperty(PropertyName = "ReconciliationResponse")]
        public ReconciliationResponse ReconciliationResponse;

        [JsonProperty(PropertyName = "ReversalResponse")]
        public EpasReversalResponse ReversalResponse;

        /// <summary>
        /// Transaction status responses can embed a repeated copy of an earlier response.
        /// </summary>
        [JsonProperty(PropertyName = "TransactionStatusResponse")]
        public EpasTransactionStatusResponse TransactionStatusResponse;
    }
}
