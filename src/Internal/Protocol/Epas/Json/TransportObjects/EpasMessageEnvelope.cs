/*
 * Top-level JSON wrapper holding a SaleToPOI request or response, plus structural checks the
 * converter does not make. IsValid first needs a header with SaleID, POIID and either ServiceID or
 * DeviceID. It then needs a body that matches the header's category, class and type. Requests pass
 * only as display, input or print device requests or as event notifications. Responses pass per
 * category when their class and type fit and the body's Response is present.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    internal class EpasMessageEnvelope {
        public EpasSaleToPOIRequest SaleToPOIRequest;
        public EpasSaleToPOIResponse SaleToPOIResponse;

        /// <summary>
        /// Json.NET uses this public parameterless constructor when deserialising.
        /// </summary>
        public EpasMessageEnvelope() {}

        public EpasMessageEnvelope(EpasSaleToPOIRequest request) {
            this.SaleToPOIRequest = request;
        }

        public EpasMessageEnvelope(EpasSaleToPOIResponse response) {
            this.SaleToPOIResponse = response;
        }

        /// <summary>
        /// The &amp;&amp; operators bind tighter than ||, so an invalid request does not end the
        /// check. For example, an envelope with a Payment request, which the request check rejects,
        /// and a valid Login response still returns true.
        /// </summary>
        public bool IsValid() {
            return SaleToPOIRequest != null && IsValidRequestMessage(SaleToPOIRequest) ||
                   SaleToPOIResponse != null && IsValidResponseMessage(SaleToPOIResponse);
        }

        private bool IsValidRequestMessage(EpasSaleToPOIRequest saleToPOIRequest) {
            return IsValidMessageHeader(saleToPOIRequest.MessageHeader) && IsValidMessageContents(saleToPOIRequest);
        }

        private bool IsValidResponseMessage(EpasSaleToPOIResponse saleToPOIResponse) {
            return IsValidMessageHeader(saleToPOIResponse.MessageHeader) && IsValidMessageContents(saleToPOIResponse);
        }

        /// <summary>
        /// Either ID is enough: a device message with DeviceID set and ServiceID null passes.
        /// ProtocolVersion is not checked.
        /// </summary>
        private bool IsValidMessageHeader(MessageHeader messageHeader) {
            return messageHeader != null &&
                (messageHeader.ServiceID != null || messageHeader.DeviceID != null) &&
                messageHeader.SaleID != null &&
                messageHeader.POIID != null;
        }

        /// <summary>
        /// Only four request categories are accepted, and every other category, such as Payment or
        /// Login, returns false. Display, Input and Print must be Device Requests, and Event must
        /// be an Event Notification.
        /// </summary>
        private bool IsValidMessageContents(EpasSaleToPOIRequest saleToPOIRequest) {
            // The header is known to be non-null here, because IsValidMessageHeader runs first and
            // && short-circuits.
            MessageHeader header = saleToPOIRequest.MessageHeader;

            switch (header.MessageCategory) {
                case MessageCategory.Display:
                    return IsDeviceRequest(header) && saleToPOIRequest.DisplayRequest != null;
                case MessageCategory.Event:
                    return IsEventNotification(header) && saleToPOIRequest.EventNotification != null;
                case MessageCategory.Input:
                    return IsDeviceRequest(header) && saleToPOIRequest.InputRequest != null;
                case MessageCategory.Print:
                    return IsDeviceRequest(header) && saleToPOIRequest.PrintRequest != null;
                default:
                    return false;
            }
        }

        private bool IsValidMessageContents(EpasSaleToPOIResponse saleToPOIResponse) {
            MessageHeader header = saleToPOIResponse.MessageHeader;

            switch (header.MessageCategory) {
                case MessageCategory.Admin:
                    return IsServiceResponse(header) && saleToPOIResponse.AdminResponse != null && IsValidResponse(saleToPOIResponse.AdminResponse.Response);
                case MessageCategory.BalanceInquiry:
                    return IsServiceResponse(header) && saleToPOIResponse.BalanceInquiryResponse != null && IsValidResponse(saleToPOIResponse.BalanceInquiryResponse.Response);
                case MessageCategory.CardAcquisition:
                    return IsServiceResponse(header) && saleToPOIResponse.CardAcquisitionResponse != null && IsValidResponse(saleToPOIResponse.CardAcquisitionResponse.Response);
                case MessageCategory.Diagnosis:
                    return IsServiceResponse(header) && saleToPOIResponse.DiagnosisResponse != null && IsValidResponse(saleToPOIResponse.DiagnosisResponse.Response);
                case MessageCategory.Display:
                    // Only the first OutputResult is checked. An empty array is rejected, while a
                    // two-element array passes when [0].Response is set, whatever [1] holds.
                    return IsDeviceResponse(header) && saleToPOIResponse.DisplayResponse?.OutputResult != null && saleToPOIResponse.DisplayResponse.OutputResult.Length > 0 && IsValidResponse(saleToPOIResponse.DisplayResponse.OutputResult[0].Response);
                case MessageCategory.EnableService:
                    return IsServiceResponse(header) && saleToPOIResponse.EnableServiceResponse != null && IsValidResponse(saleToPOIResponse.EnableServiceResponse.Response);
                case MessageCategory.Input:
                    // The ?. operator turns a missing InputResult into null, which IsValidResponse
                    // rejects without throwing.
                    return IsDeviceResponse(header) && saleToPOIResponse.InputResponse != null && IsValidResponse(saleToPOIResponse.InputResponse.InputResult?.Response);
                case MessageCategory.Login:
                    return IsServiceResponse(header) && saleToPOIResponse.LoginResponse != null && IsValidResponse(saleToPOIResponse.LoginResponse.Response);
                case MessageCategory.Logout:
                    return IsServiceResponse(header) && saleToPOIResponse.LogoutResponse != null && IsValidResponse(saleToPOIResponse.LogoutResponse.Response);
                case MessageCategory.Payment:
                    return IsServiceResponse(header) && saleToPOIResponse.PaymentResponse != null && IsValidResponse(saleToPOIResponse.PaymentResponse.Response);
                case MessageCategory.Print:
                    return IsDeviceResponse(header) && saleToPOIResponse.PrintResponse != null && IsValidResponse(saleToPOIResponse.PrintResponse.Response);
                case MessageCategory.Reconciliation:
                    return IsServiceResponse(header) && saleToPOIResponse.ReconciliationResponse != null && IsValidResponse(saleToPOIResponse.ReconciliationResponse.Response);
                case MessageCategory.Reversal:
                    return IsServiceResponse(header) && saleToPOIResponse.ReversalResponse != null && IsValidResponse(saleToPOIResponse.ReversalResponse.Response);
                case MessageCategory.TransactionStatus:
                    return IsServiceResponse(header) && saleToPOIResponse.TransactionStatusResponse != null && IsValidResponse(saleToPOIResponse.TransactionStatusResponse.Response);
                case MessageCategory.AccountSelection:
                    return IsServiceResponse(header) && saleToPOIResponse.AccountSelectionResponse != null && IsValidResponse(saleToPOIResponse.AccountSelectionResponse.Response);
                case MessageCategory.AccountOperationSelection:
                    return IsServiceResponse(header) && saleToPOIResponse.AccountOperationSelectionResponse != null && IsValidResponse(saleToPOIResponse.AccountOperationSelectionResponse.Response);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Class and type must both match; for example, a Service-class header with MessageType
        /// Notification fails.
        /// </summary>
        private bool IsServiceResponse(MessageHeader header) {
            return header.MessageClass == MessageClass.Service && header.MessageType == MessageType.Response;
        }

        private bool IsDeviceRequest(MessageHeader header) {
            return header.MessageClass == MessageClass.Device && header.MessageType == MessageType.Request;
        }

        private bool IsDeviceResponse(MessageHeader header) {
            return header.MessageClass == MessageClass.Device && header.MessageType == MessageType.Response;
        }

        private bool IsEventNotification(MessageHeader header) {
            return header.MessageClass == MessageClass.Event && header.MessageType == MessageType.Notification;
        }

        /// <summary>
        /// Only checks presence; the result values inside Response are not inspected.
        /// </summary>
        private bool IsValidResponse(Response response) {
            return response != null;
        }

        /// <summary>
        /// IsRequest and IsResponse test presence only, not validity, and both can be true for the
        /// same envelope.
        /// </summary>
        public bool IsRequest() {
            return SaleToPOIRequest != null;
        }

        public bool IsResponse() {
            return SaleToPOIResponse != null;
        }
    }
}
