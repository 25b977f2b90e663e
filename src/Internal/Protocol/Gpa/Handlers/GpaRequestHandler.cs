/*
 * Routes requests received from the terminal by message class. Device requests are handled only
 * while a service dialogue is in progress and their ServiceID matches the one in progress;
 * otherwise a NotAllowed failure is returned where the category calls for a response. Service
 * requests are only logged as not implemented, and event notifications go to
 * EventNotificationHandler. Accepted input, display and print requests first stop or extend the
 * service timer, may send an early success response, and are then passed with the session to their
 * category handler.
 */
using NLog;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Gpa.Json;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Handlers.Request;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Handlers
{
    internal class GpaRequestHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(GpaRequestHandler).ToString());

        private readonly GpaSession session;

        private readonly GpaMessageEnvelopeConverter messageConverter;

        private readonly IProtocolSender sender;

        private readonly IVimApiListener apiListener;

        public GpaRequestHandler(GpaSession session,
                                 GpaMessageEnvelopeConverter messageConverter,
                                 IProtocolSender sender,
                                 IVimApiListener apiListener)
        {
            this.session = session;
            this.messageConverter = messageConverter;
            this.sender = sender;
            this.apiListener = apiListener;
        }

        public void Handle(GpaSaleToPOIRequest request)
        {
            // A MessageClass other than these three is ignored with no response and no log entry.
            switch (request.MessageHeader.MessageClass)
            {
                case Epas.Json.TransportObjects.MessageClass.Device:
                    HandleReceivedDeviceRequest(request);
                    break;

                case Epas.Json.TransportObjects.MessageClass.Service:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Handling of received service request not implemented", request.MessageHeader.POIID, request.MessageHeader.SaleID);
                    break;

                case Epas.Json.TransportObjects.MessageClass.Event:
                    HandleReceivedEventNotification(request);
                    break;
            }
        }

        private void HandleReceivedDeviceRequest(GpaSaleToPOIRequest deviceRequest)
        {
            if (IsAllowedToHandleDeviceRequest(deviceRequest))
            {
                HandleDeviceRequest(deviceRequest);
                return;
            }

            SendNotAllowedAsResponse(deviceRequest);
        }

        private bool IsAllowedToHandleDeviceRequest(GpaSaleToPOIRequest deviceRequest)
        {
            // Both conditions must hold, and the second is evaluated only when a service dialogue
            // is in progress.
            return session.IsServiceDialogueInProgress()
                   && HasDeviceRequestSameServiceIdAsServiceRequest(deviceRequest);
        }

        private bool HasDeviceRequestSameServiceIdAsServiceRequest(GpaSaleToPOIRequest deviceRequest)
        {
            // A missing or empty ServiceID always makes the device request not allowed, even
            // during a service dialogue.
            return deviceRequest.MessageHeader.ServiceID != null
                   && deviceRequest.MessageHeader.ServiceID.Length > 0
                   && IsMatchingServiceIdWithServiceRequestInProgress(deviceRequest.MessageHeader.ServiceID);
        }

        private bool IsMatchingServiceIdWithServiceRequestInProgress(string serviceID)
        {
            GpaSaleToPOIRequest serviceRequest = GetServiceRequestInProgress();
            // The comparison uses the current culture and ignores case, so "abc1" matches "ABC1".
            return string.Equals(serviceID, serviceRequest.MessageHeader.ServiceID, System.StringComparison.CurrentCultureIgnoreCase);
        }

        private GpaSaleToPOIRequest GetServiceRequestInProgress()
        {
            return session.ServiceRequest;
        }

        private void HandleDeviceRequest(GpaSaleToPOIRequest deviceRequest)
        {
            switch (deviceRequest.MessageHeader.MessageCategory)
            {
                case Epas.Json.TransportObjects.MessageCategory.Input:
                    HandleInputRequest(deviceRequest);
                    break;

                case Epas.Json.TransportObjects.MessageCategory.Display:
                    HandleDisplayRequest(deviceRequest);
                    break;

                case Epas.Json.TransportObjects.MessageCategory.Print:
                    HandlePrintRequest(deviceRequest);
                    break;

                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled device request category: '{2}'",
                        deviceRequest.MessageHeader.POIID,
                        deviceRequest.MessageHeader.SaleID,
                        deviceRequest.MessageHeader.MessageCategory);
                    break;
            }
        }

        private void HandleInputRequest(GpaSaleToPOIRequest deviceRequest)
        {
            // Adjusts the service timer before the input listener and device timer are created.
            StopOrResetServiceTimer(deviceRequest);

            EcrInputHandler ecrResultListener = new EcrInputHandler(
                sender,
                deviceRequest.MessageHeader,
                deviceRequest.InputRequest);

            // The device timer is started before InputRequestHandler.Handle runs, so it is already
            // counting while the input is handled.
            StartInputDeviceRequestTimer(deviceRequest, ecrResultListener);

            InputRequestHandler.Handle(session, deviceRequest.MessageHeader, deviceRequest.InputRequest, ecrResultListener);
        }

        private void StopOrResetServiceTimer(GpaSaleToPOIRequest deviceRequest)
        {
            int inputTimeout = GetInputTimeout(deviceRequest.InputRequest);
            // When no maximum input time is given, the service timer is stopped instead of
            // extended. For example, MaxInputTime 30 resets it to 90 seconds, and 0 or absent
            // stops it.
            if (inputTimeout == 0)
            {
                StopServiceTimer();
            }
            else
            {
                ResetServiceTimer(inputTimeout);
            }
        }

        private int GetInputTimeout(Epas.Json.TransportObjects.InputRequest inputRequest)
        {
            // A missing InputData or a missing MaxInputTime both give 0, which is treated as "no
            // input time limit".
            return inputRequest.InputData?.MaxInputTime ?? 0;
        }

        private void StopServiceTimer()
        {
            sender.StopTimer(ProtocolMessageType.Service);
        }

        private void ResetServiceTimer(int extraTimeoutInSeconds)
        {
            // The service timer is set to 60 seconds plus the extra time. Display and print
            // requests pass 0 and so get 60 seconds.
            sender.ResetTimer(ProtocolMessageType.Service, 60 + extraTimeoutInSeconds);
        }

        private void StartInputDeviceRequestTimer(
            GpaSaleToPOIRequest request,
            ITimeoutListener timeoutListener)
        {
            int timeoutInSeconds = GetInputTimeout(request.InputRequest);
            if (timeoutInSeconds == 0)
            {
                // Without an input time limit no device timer is started, matching the stopped
                // service timer.
                return;
            }

            // Wraps the ECR input listener so that an expired input can reach it as well as the
            // sender.
            ITimeoutListener inputTimeoutHandler = new InputRequestTimeoutHandler(
                sender,
                request.MessageHeader,
                request.InputRequest,
                timeoutListener);

            ProtocolTimeout timeout = GpaProtocolHandler.CreateProtocolTimeout(
                ProtocolMessageType.Device,
                timeoutInSeconds,
                inputTimeoutHandler,
                request.MessageHeader.SaleID);

            // This timer is started directly rather than attached to an outgoing message as in
            // SendMessage.
            sender.StartTimer(timeout);
        }

        private void HandleDisplayRequest(GpaSaleToPOIRequest deviceRequest)
        {
            ResetServiceTimer(0);

            // Any required response is sent as a success before DisplayRequestHandler runs, so it
            // does not depend on what the handler then does.
            if (IsDisplayResponseRequired(deviceRequest.DisplayRequest))
            {
                SendDisplayResponse(deviceRequest);
            }

            DisplayRequestHandler.Handle(
                session,
                deviceRequest.MessageHeader,
                deviceRequest.DisplayRequest);
        }

        private bool IsDisplayResponseRequired(Epas.Json.TransportObjects.DisplayRequest displayRequest)
        {
            foreach (Epas.Json.TransportObjects.DisplayOutput displayOutput in displayRequest.DisplayOutput)
            {
                // Only an explicit false skips an output, and a missing flag counts as required.
                // For example, [false, null] gives true, [false, false] gives false, and an empty
                // list gives false.
                if (displayOutput.ResponseRequiredFlag != null && !(bool)displayOutput.ResponseRequiredFlag)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        private void SendDisplayResponse(GpaSaleToPOIRequest deviceRequest)
        {
            GpaSaleToPOIResponse response = Creators.DisplayResponseCreator.CreateSuccessResponseGpa(
                deviceRequest.MessageHeader,
                deviceRequest.DisplayRequest);

            string responseJson = messageConverter.ConvertResponseToJson(response);

            // The null timeout means no reply is awaited for this response.
            sender.SendMessage(responseJson, null);
        }

        private void HandlePrintRequest(GpaSaleToPOIRequest deviceRequest)
        {
            ResetServiceTimer(0);

            // Only ResponseMode Immediate triggers this early success response. For other modes
            // nothing is sent here, and the request is still passed to PrintRequestHandler.
            if (IsImmediatePrintResponseRequired(deviceRequest.PrintRequest))
            {
                SendImmediatePrintResponse(deviceRequest);
            }

            EcrPrintHandler ecrResultListener = new EcrPrintHandler(
                sender,
                deviceRequest.MessageHeader,
                deviceRequest.PrintRequest);

            PrintRequestHandler.Handle(
                session,
                deviceRequest.MessageHeader,
                deviceRequest.PrintRequest,
                ecrResultListener);
        }

        private bool IsImmediatePrintResponseRequired(
            Epas.Json.TransportObjects.PrintRequest printRequest)
        {
            // Narrower than IsPrintResponseRequired, which is true for every mode except
            // NotRequired, including Immediate.
            return printRequest.PrintOutput.ResponseMode == Epas.Json.TransportObjects.ResponseMode.Immediate;
        }

        private void SendImmediatePrintResponse(GpaSaleToPOIRequest deviceRequest)
        {
            GpaSaleToPOIResponse response = Creators.PrintResponseCreator.CreateSuccessResponseGpa(
                deviceRequest.MessageHeader,
                deviceRequest.PrintRequest);

            string responseJson = messageConverter.ConvertResponseToJson(response);

            sender.SendMessage(responseJson, null);
        }

        private void SendNotAllowedAsResponse(GpaSaleToPOIRequest request)
        {
            string errorMsg = "Forbidden request, not part of service dialogue";

            // Input requests always receive a failure response, because no response flag is
            // checked for them.
            if (request.MessageHeader.MessageCategory == Epas.Json.TransportObjects.MessageCategory.Input)
            {
                GpaSaleToPOIResponse response = InputResponseCreator.CreateFailureResponseGpa(
                    request.MessageHeader,
                    request.InputRequest,
                    Epas.Json.TransportObjects.ErrorCondition.NotAllowed,
                    errorMsg);
                string responseJson = messageConverter.ConvertResponseToJson(response);

                sender.SendMessage(responseJson, null);
            }
            else if (request.MessageHeader.MessageCategory == Epas.Json.TransportObjects.MessageCategory.Display)
            {
                // Uses the same per-output flag rule as accepted display requests: if no output
                // requires a response, nothing is sent.
                if (IsDisplayResponseRequired(request.DisplayRequest))
                {
                    GpaSaleToPOIResponse response = DisplayResponseCreator.CreateFailureResponseGpa(
                        request.MessageHeader,
                        request.DisplayRequest,
                        Epas.Json.TransportObjects.ErrorCondition.NotAllowed,
                        errorMsg);
                    string responseJson = messageConverter.ConvertResponseToJson(response);

                    sender.SendMessage(responseJson, null);
                }
                else
                {
                    logger.Debug(
                        "TerminalId: {0}, EcrId: {1}, Discarding display request without sending response",
                        request.MessageHeader.POIID,
                        request.MessageHeader.SaleID);
                }
            }
            else if (request.MessageHeader.MessageCategory == Epas.Json.TransportObjects.MessageCategory.Print)
            {
                // Any mode other than NotRequired, Immediate included, receives the NotAllowed
                // failure.
                if (IsPrintResponseRequired(request.PrintRequest))
                {
                    GpaSaleToPOIResponse response = PrintResponseCreator.CreateFailureResponseGpa(
                        request.MessageHeader,
                        request.PrintRequest,
                        Epas.Json.TransportObjects.ErrorCondition.NotAllowed,
                        errorMsg);
                    string responseJson = messageConverter.ConvertResponseToJson(response);

                    sender.SendMessage(responseJson, null);
                }
                else
                {
                    logger.Warn(
                        "TerminalId: {0}, EcrId: {1}, Discarding print request without sending response",
                        request.MessageHeader.POIID,
                        request.MessageHeader.SaleID);
                }
            }
            else
            {
                // Other categories get no response at all, only this error log.
                logger.Error("TerminalId: {0}, EcrId: {1}, NotAllowed response not implemented for message category: '{2}'",
                    request.MessageHeader.POIID,
                    request.MessageHeader.SaleID,
                    request.MessageHeader.MessageCategory);
            }
        }

        private bool IsPrintResponseRequired(Epas.Json.TransportObjects.PrintRequest printRequest)
        {
            return printRequest.PrintOutput.ResponseMode != Epas.Json.TransportObjects.ResponseMode.NotRequired;
        }

        private void HandleReceivedEventNotification(GpaSaleToPOIRequest request)
        {
            // Event notifications are handled without the service dialogue check that device
            // requests go through.
            EventNotificationHandler.Handle(
                session,
                request.MessageHeader,
                request.EventNotification,
                apiListener,
                sender);
        }
    }
}
