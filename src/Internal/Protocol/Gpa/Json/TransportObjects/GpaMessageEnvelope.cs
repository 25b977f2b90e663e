/*
 * Root JSON object that holds either a SaleToPOIRequest or a SaleToPOIResponse. IsValid checks the
 * structure before anything is dispatched. The header needs SaleID, POIID and either ServiceID or
 * DeviceID, then a per-category check requires the matching class/type pair and the body field for
 * that category. Requests pass only for the Display, Input and Print device categories and for
 * events. Responses pass for the listed service categories and for Display, Input and Print device
 * responses. IsRequest and IsResponse test presence only.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects
{
   internal class GpaMessageEnvelope
    {
            /// <summary>
            /// Public fields, so Json.NET binds them by the JSON property names.
            /// </summary>
            public GpaSaleToPOIRequest SaleToPOIRequest;
            public GpaSaleToPOIResponse SaleToPOIResponse;
            
            /// <summary>
            /// Json.NET deserialises through this parameterless constructor.
            /// </summary>
            public GpaMessageEnvelope() {
            }

            public GpaMessageEnvelope(GpaSaleToPOIRequest request)
            {
                this.SaleToPOIRequest = request;
            }

            public GpaMessageEnvelope(GpaSaleToPOIResponse response)
            {
                this.SaleToPOIResponse = response;
            }

            /// <summary>
            /// &amp;&amp; binds tighter than ||, so this reads (request present and valid) or
            /// (response present and valid); when both parts are present, a valid request alone
            /// gives true without checking the response.
            /// </summary>
            public bool IsValid()
            {
                return (SaleToPOIRequest != null && IsValidRequestMessage(SaleToPOIRequest) || 
                        (SaleToPOIResponse != null && IsValidResponseMessage(SaleToPOIResponse)));
            }

            private bool IsValidRequestMessage(GpaSaleToPOIRequest saleToPOIRequest)
            {
                return IsValidMessageHeader(saleToPOIRequest.MessageHeader) && IsValidMessageContents(saleToPOIRequest);
            }

            private bool IsValidResponseMessage(GpaSaleToPOIResponse saleToPOIResponse) {
                return IsValidMessageHeader(saleToPOIResponse.MessageHeader) && IsValidMessageContents(saleToPOIResponse);
            }

            private bool IsValidMessageHeader(MessageHeader messageHeader)
            {
                return messageHeader != null &&
                       (messageHeader.ServiceID != null || messageHeader.DeviceID != null) &&
                       messageHeader.SaleID != null &&
                       messageHeader.POIID != null;
            }

            private bool IsValidMessageContents(GpaSaleToPOIRequest saleToPOIRequest) {
                MessageHeader messageHeader = saleToPOIRequest.MessageHeader;
                
                // The header's MessageCategory picks the body field that must be set; other body
                // fields are not inspected, so a Display request that also carries a PrintRequest
                // still passes.
                switch (messageHeader.MessageCategory)
                {
                    case MessageCategory.Display:
                            return IsDeviceRequest(messageHeader) && saleToPOIRequest.DisplayRequest != null;

                    case MessageCategory.Event:
                            return IsEventNotification(messageHeader) && saleToPOIRequest.EventNotification != null;

                    case MessageCategory.Input:
                            return IsDeviceRequest(messageHeader) && saleToPOIRequest.InputRequest != null;

                    case MessageCategory.Print:
                            return IsDeviceRequest(messageHeader) && saleToPOIRequest.PrintRequest != null;

                    // Every other request category, Payment or Login for example, fails
                    // validation.
                    default:
                        return false;
                }
            }

            private bool IsValidMessageContents(GpaSaleToPOIResponse saleToPOIResponse) 
            {
                MessageHeader messageHeader = saleToPOIResponse.MessageHeader;
                
                // Each service category needs the Service/Response pair, its body and a non-null
                // Response inside it; the Response's contents are not examined here.
                switch (messageHeader.MessageCategory) {
                    case MessageCategory.Admin:
                        return IsServiceResponse(messageHeader) && 
                            saleToPOIResponse.AdminResponse != null && 
                            IsValidResponse(saleToPOIResponse.AdminResponse.Response);

                    case MessageCategory.BalanceInquiry:
                        return IsServiceResponse(messageHeader) && 
                            saleToPOIResponse.BalanceInquiryResponse != null &&
                            IsValidResponse(saleToPOIResponse.BalanceInquiryResponse.Response);

                    case MessageCategory.CardAcquisition:
                        return IsServiceResponse(messageHeader) && 
                            saleToPOIResponse.CardAcquisitionResponse != null &&
                            IsValidResponse(saleToPOIResponse.CardAcquisitionResponse.Response);

                    case MessageCategory.Diagnosis:
                        return IsServiceResponse(messageHeader) && 
                            saleToPOIResponse.DiagnosisResponse != null &&
                            IsValidResponse(saleToPOIResponse.DiagnosisResponse.Response);

                    // OutputResult must be a non-empty array, and only element 0 is checked: with
                    // two results where the second lacks a Response, this still passes. The ?.
                    // makes a missing DisplayResponse fail instead of throwing.
                    case MessageCategory.Display:
                        return IsDeviceResponse(messageHeader) && 
                            saleToPOIResponse.DisplayResponse?.OutputResult != null &&
                            saleToPOIResponse.DisplayResponse.OutputResult.Length > 0 &&
                            IsValidResponse(saleToPOIResponse.DisplayResponse.OutputResult[0].Response);

                    case MessageCategory.EnableService:
                        return IsServiceResponse(messageHeader) && 
                            saleToPOIResponse.EnableServiceResponse != null &&
                            IsValidResponse(saleToPOIResponse.EnableServiceResponse.Response);

                    // InputResult?. turns a missing InputResult into a null Response, which fails
                    // IsValidResponse instead of throwing.
                    case MessageCategory.Input:
                        return IsDeviceResponse(messageHeader) && 
                            saleToPOIResponse.InputResponse != null &&
                            IsValidResponse(saleToPOIResponse.InputResponse.InputResult?.Response);
                        
                    case MessageCategory.Login:
                        return IsServiceResponse(messageHeader) && 
                            saleToPOIResponse.LoginResponse != null &&
                            IsValidResponse(saleToPOIResponse.LoginResponse.Response);
                        
                    case MessageCategory.Logout:
                        return IsServiceResponse(messageHeader) && 
                            saleToPOIResponse.LogoutResponse != null &&
                            IsValidResponse(saleToPOIResponse.LogoutResponse.Response);

                    case MessageCategory.Payment:
                        return IsServiceResponse(messageHeader) && 
                            saleToPOIResponse.PaymentResponse != null &&
                            IsValidResponse(saleToPOIResponse.PaymentResponse.Response);

                    case MessageCategory.Print:
                        return IsDeviceResponse(messageHeader) && 
                            saleToPOIResponse.PrintResponse != null &&
                            IsValidResponse(saleToPOIResponse.PrintResponse.Response);

                    case MessageCategory.Reconciliation:
                        return IsServiceResponse(messageHeader) && 
                            saleToPOIResponse.ReconciliationResponse != null &&
                            IsValidResponse(saleToPOIResponse.ReconciliationResponse.Response);

                    case MessageCategory.Reversal:
                        return IsServiceResponse(messageHeader) && 
                            saleToPOIResponse.ReversalResponse != null &&
                            IsValidResponse(saleToPOIResponse.ReversalResponse.Response);

                    case MessageCategory.TransactionStatus:
                        return IsServiceResponse(messageHeader) && 
                            saleToPOIResponse.TransactionStatusResponse != null &&
                            IsValidResponse(saleToPOIResponse.TransactionStatusResponse.Response);

                    // Any category not listed above fails validation.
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
            
            private bool IsValidResponse(Response response)
            {
                return response != null;
            }
            
            /// <summary>
            /// Tests presence only, not validity; Handle calls this only after IsValid has passed.
            /// </summary>
            public bool IsRequest() {
                return SaleToPOIRequest != null;
            }

            public bool IsResponse() {
                return SaleToPOIResponse != null;
            }
    }
}
