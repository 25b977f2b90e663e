/*
 * Top-level JSON wrapper that holds a request, a response or both, with structural checks run on
 * it after parsing. IsValid accepts the envelope when either side passes. The header must carry
 * SaleID, POIID and at least one of ServiceID or DeviceID. The header's category must agree with
 * its class and type, and the body field for that category must be present. Requests pass only for
 * Display, Input and Print device requests and for Event notifications. Responses pass for the
 * service categories listed and for Display, Input and Print device responses.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoMessageEnvelope
  {
    public NexoSaleToPOIRequest SaleToPOIRequest;

    public NexoSaleToPOIResponse SaleToPOIResponse;

    /// <summary>
    /// Parameterless constructor that Json.NET uses when parsing; both sides start null.
    /// </summary>
    public NexoMessageEnvelope()
    {
    }

    public NexoMessageEnvelope(NexoSaleToPOIRequest request)
    {
      SaleToPOIRequest = request;
    }

    public NexoMessageEnvelope(NexoSaleToPOIResponse response)
    {
      SaleToPOIResponse = response;
    }

    public bool IsValid()
    {
      // One passing side is enough, even if the other side is malformed. An envelope with neither
      // side set is invalid.
      return (SaleToPOIRequest != null && IsValidRequestMessage(SaleToPOIRequest)) ||
             (SaleToPOIResponse != null && IsValidResponseMessage(SaleToPOIResponse));
    }

    private bool IsValidRequestMessage(NexoSaleToPOIRequest saleToPOIRequest)
    {
      return IsValidMessageHeader(saleToPOIRequest.MessageHeader) && IsValidMessageContents(saleToPOIRequest);
    }

    private bool IsValidResponseMessage(NexoSaleToPOIResponse saleToPOIResponse)
    {
      return IsValidMessageHeader(saleToPOIResponse.MessageHeader) && IsValidMessageContents(saleToPOIResponse);
    }

    private bool IsValidMessageHeader(MessageHeader messageHeader)
    {
      // A header with only DeviceID, SaleID and POIID passes. One with ServiceID and SaleID but no
      // POIID fails.
      return messageHeader != null &&
             (messageHeader.ServiceID != null || messageHeader.DeviceID != null) &&
             (messageHeader.SaleID != null) &&
             (messageHeader.POIID != null);
    }

    private bool IsValidMessageContents(NexoSaleToPOIRequest saleToPOIRequest)
    {
      MessageHeader header = saleToPOIRequest.MessageHeader;
      switch (header.MessageCategory)
      {
        case MessageCategory.Display:
          // Category and class must agree: a Display header marked as a Service message fails even
          // if DisplayRequest is set.
          return IsDeviceRequest(header) && saleToPOIRequest.DisplayRequest != null;
        case MessageCategory.Event:
          return IsEventNotification(header) && saleToPOIRequest.EventNotification != null;
        case MessageCategory.Input:
          return IsDeviceRequest(header) && saleToPOIRequest.InputRequest != null;
        case MessageCategory.Print:
          return IsDeviceRequest(header) && saleToPOIRequest.PrintRequest != null;
      }

      // Any request category not listed, such as Payment or Login, is rejected.
      return false;
    }

    private bool IsValidMessageContents(NexoSaleToPOIResponse saleToPOIResponse)
    {
      MessageHeader header = saleToPOIResponse.MessageHeader;
      switch (header.MessageCategory)
      {
        case MessageCategory.Admin:
          return IsServiceResponse(header) && saleToPOIResponse.AdminResponse != null &&
                 IsValidResponse(saleToPOIResponse.AdminResponse.Response);
        case MessageCategory.BalanceInquiry:
          return IsServiceResponse(header) && saleToPOIResponse.BalanceInquiryResponse != null &&
                 IsValidResponse(saleToPOIResponse.BalanceInquiryResponse.Response);
        case MessageCategory.CardAcquisition:
          return IsServiceResponse(header) && saleToPOIResponse.CardAcquisitionResponse != null &&
                 IsValidResponse(saleToPOIResponse.CardAcquisitionResponse.Response);
        case MessageCategory.Diagnosis:
          return IsServiceResponse(header) && saleToPOIResponse.DiagnosisResponse != null &&
                 IsValidResponse(saleToPOIResponse.DiagnosisResponse.Response);
        case MessageCategory.Display:
          // Display results come in an array, and only the first element's Response is checked. A
          // null or empty array fails.
          return IsDeviceResponse(header) && saleToPOIResponse.DisplayResponse?.OutputResult != null
                 && saleToPOIResponse.DisplayResponse.OutputResult.Length > 0
                 && IsValidResponse(saleToPOIResponse.DisplayResponse.OutputResult[0].Response);
        case MessageCategory.EnableService:
          return IsServiceResponse(header) && saleToPOIResponse.EnableServiceResponse != null &&
                 IsValidResponse(saleToPOIResponse.EnableServiceResponse.Response);
        case MessageCategory.Input:
          return IsDeviceResponse(header) && saleToPOIResponse.InputResponse != null
                 && IsValidResponse(saleToPOIResponse.InputResponse.InputResult?.Response);
        case MessageCategory.Login:
          return IsServiceResponse(header) && saleToPOIResponse.LoginResponse != null &&
                 IsValidResponse(saleToPOIResponse.LoginResponse.Response);
        case MessageCategory.Logout:
          return IsServiceResponse(header) && saleToPOIResponse.LogoutResponse != null &&
                 IsValidResponse(saleToPOIResponse.LogoutResponse.Response);
        case MessageCategory.Payment:
          return IsServiceResponse(header) && saleToPOIResponse.PaymentResponse != null &&
                 IsValidResponse(saleToPOIResponse.PaymentResponse.Response);
        case MessageCategory.Print:
          return IsDeviceResponse(header) && saleToPOIResponse.PrintResponse != null &&
                 IsValidResponse(saleToPOIResponse.PrintResponse.Response);
        case MessageCategory.Reconciliation:
          return IsServiceResponse(header) && saleToPOIResponse.ReconciliationResponse != null &&
                 IsValidResponse(saleToPOIResponse.ReconciliationResponse.Response);
        case MessageCategory.Reversal:
          return IsServiceResponse(header) && saleToPOIResponse.ReversalResponse != null &&
                 IsValidResponse(saleToPOIResponse.ReversalResponse.Response);
        case MessageCategory.TransactionStatus:
          return IsServiceResponse(header) && saleToPOIResponse.TransactionStatusResponse != null &&
                 IsValidResponse(saleToPOIResponse.TransactionStatusResponse.Response);
        case MessageCategory.AccountSelection:
          return IsServiceResponse(header) && saleToPOIResponse.AccountSelectionResponse != null &&
                 IsValidResponse(saleToPOIResponse.AccountSelectionResponse.Response);
        case MessageCategory.AccountOperationSelection:
          return IsServiceResponse(header) && saleToPOIResponse.AccountOperationSelectionResponse != null &&
                 IsValidResponse(saleToPOIResponse.AccountOperationSelectionResponse.Response);
      }

      // Response categories not listed, such as Event, are rejected.
      return false;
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
    /// Checks presence only. The outcome inside Response is not examined, so a response that
    /// reports failure still counts as valid here.
    /// </summary>
    private bool IsValidResponse(Response response)
    {
      return response != null;
    }

    /// <summary>
    /// Presence only, with no validation. IsRequest and IsResponse can both be true for one
    /// envelope.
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
