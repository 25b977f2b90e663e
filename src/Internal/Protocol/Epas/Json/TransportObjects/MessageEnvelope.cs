/*
 * Root JSON object that wraps either a request or a response. IsValid accepts an envelope when a
 * present part has a complete header and the body that its message category names. A header is
 * complete when it has a ServiceID or a DeviceID, plus a SaleID and a POIID. The category then
 * decides which body field must be non-null and which class and type pair the header must carry.
 * Requests pass only for Display, Input, Print and Event. Responses pass only for the categories
 * listed in the second switch, and any other category yields false. IsRequest and IsResponse only
 * test whether a part is present.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    internal class MessageEnvelope
    {
        public SaleToPOIRequest SaleToPOIRequest;
        public SaleToPOIResponse SaleToPOIResponse;

        /// <summary>
        /// Parameterless constructor used when JSON is deserialized into an envelope.
        /// </summary>
        public MessageEnvelope() { }

        public MessageEnvelope(SaleToPOIRequest request)
        {
            this.SaleToPOIRequest = request;
        }

        public MessageEnvelope(SaleToPOIResponse response)
        {
            this.SaleToPOIResponse = response;
        }

        public bool IsValid()
        {
            // An envelope with neither part is invalid. If both parts are set, one valid part is
            // enough: an invalid request next to a valid response still returns true.
            return (SaleToPOIRequest != null && IsValidRequest(SaleToPOIRequest)) ||
                   (SaleToPOIResponse != null && IsValidResponse(SaleToPOIResponse));
        }

        private bool IsValidRequest(SaleToPOIRequest saleToPOIRequest)
        {
            return IsValidMessageHeader(saleToPOIRequest.MessageHeader) && 
                IsMessageHeaderMatchingContent(saleToPOIRequest);
        }

        private bool IsValidResponse(SaleToPOIResponse saleToPOIResponse)
        {
            return IsValidMessageHeader(saleToPOIResponse.MessageHeader) &&
                IsMessageHeaderMatchingContent(saleToPOIResponse);
        }

        private bool IsValidMessageHeader(MessageHeader messageHeader)
        {
            // Either id is enough, so a device message with only a DeviceID passes if SaleID and
            // POIID are present.
            return messageHeader != null &&
                (messageHeader.ServiceID != null || messageHeader.DeviceID != null) &&
                messageHeader.SaleID != null &&
                messageHeader.POIID != null;
        }

        private bool IsMessageHeaderMatchingContent(SaleToPOIRequest saleToPOIRequest)
        {
            MessageHeader header = saleToPOIRequest.MessageHeader;

            // Only four categories are accepted for requests, so for example a Payment request
            // returns false.
            switch (header.MessageCategory)
            {
                case MessageCategory.Display:
                    return IsDeviceRequest(header) && saleToPOIRequest.DisplayRequest != null;

                case MessageCategory.Event:
                    // Event requests need the Event/Notification pair instead of Device/Request.
                    return IsEventNotification(header) && saleToPOIRequest.EventNotification != null;

                case MessageCategory.Input:
                    return IsDeviceRequest(header) && saleToPOIRequest.InputRequest != null;

                case MessageCategory.Print:
                    return IsDeviceRequest(header) && saleToPOIRequest.PrintRequest != null;

                default:
                    return false;
            }
        }

        private bool IsMessageHeaderMatchingContent(SaleToPOIResponse saleToPOIResponse)
        {
            MessageHeader header = saleToPOIResponse.MessageHeader;

            // Service categories need the Service/Response pair. Display, Input and Print need
            // Device/Response. Other body fields are not looked at.
            switch (header.MessageCategory)
            {
                case MessageCategory.Admin:
                    return IsServiceResponse(header) && saleToPOIResponse.AdminResponse != null;

                case MessageCategory.BalanceInquiry:
                    return IsServiceResponse(header) && saleToPOIResponse.BalanceInquiryResponse != null;

                case MessageCategory.CardAcquisition:
                    return IsServiceResponse(header) && saleToPOIResponse.CardAcquisitionResponse != null;

                case MessageCategory.Diagnosis:
                    return IsServiceResponse(header) && saleToPOIResponse.DiagnosisResponse != null;

                case MessageCategory.Display:
                    return IsDeviceResponse(header) && saleToPOIResponse.DisplayResponse != null;

                case MessageCategory.EnableService:
                    return IsServiceResponse(header) && saleToPOIResponse.EnableServiceResponse != null;

                case MessageCategory.Input:
                    return IsDeviceResponse(header) && saleToPOIResponse.InputResponse != null;

                case MessageCategory.Login:
                    return IsServiceResponse(header) && saleToPOIResponse.LoginResponse != null;

                case MessageCategory.Logout:
                    return IsServiceResponse(header) && saleToPOIResponse.LogoutResponse != null;

                case MessageCategory.Payment:
                    return IsServiceResponse(header) && saleToPOIResponse.PaymentResponse != null;

                case MessageCategory.Print:
                    return IsDeviceResponse(header) && saleToPOIResponse.PrintResponse != null;

                case MessageCategory.Reconciliation:
                    return IsServiceResponse(header) && saleToPOIResponse.ReconciliationResponse != null;

                case MessageCategory.Reversal:
                    return IsServiceResponse(header) && saleToPOIResponse.ReversalResponse != null;

                case MessageCategory.TransactionStatus:
                    return IsServiceResponse(header) && saleToPOIResponse.TransactionStatusResponse != null;

                case MessageCategory.AccountSelection:
                    return IsServiceResponse(header) && saleToPOIResponse.AccountSelectionResponse != null;

                case MessageCategory.AccountOperationSelection:
                    return IsServiceResponse(header) && saleToPOIResponse.AccountOperationSelectionResponse != null;

                default:
                    return false;
            }
        }

        private bool IsServiceResponse(MessageHeader header)
        {
            return header.MessageClass == MessageClass.Service && header.MessageType == MessageType.Response;
        }

        private bool IsDeviceRequest(MessageHeader header)
        {
            return header.MessageClass == MessageClass.Device && header.MessageType == MessageType.Request;
        }

        private bool IsDeviceResponse(MessageHeader header)
        {
            return header.MessageClass == MessageClass.Device && header.MessageType == MessageType.Response;
        }

        private bool IsEventNotification(MessageHeader header)
        {
            return header.MessageClass == MessageClass.Event && header.MessageType == MessageType.Notification;
        }

        /// <summary>
        /// Tests presence only, not validity. IsRequest and IsResponse can both be true for the
        /// same envelope.
        /// </summary>
        public bool IsRequest()
        {
            return SaleToPOIRequest != null;
        }

        public bool IsResponse()
        {
            return SaleToPOIResponse != null;
        }
    }
}
