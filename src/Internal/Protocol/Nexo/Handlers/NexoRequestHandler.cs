/*
 * Dispatches one request received from the terminal according to its message class. A device
 * request is served only when a service dialogue is in progress on the session and the request's
 * ServiceID matches the ServiceID of the service request in progress. Otherwise a NotAllowed
 * failure response is sent where the request expects one. Allowed input, display and print
 * requests adjust the service timer, may reply at once, and are handed to the shared request
 * handlers. Input and print requests also get ECR-side handlers that answer through the same
 * sender. Event notifications go to EventNotificationHandler, and service requests are only
 * logged.
 */
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Handlers.Request;
using Ixdara.Vim.Internal.Protocol.Nexo.Json;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Handlers
{
    internal class NexoRequestHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(NexoRequestHandler).ToString());
        private readonly NexoSession session;
        private readonly NexoMessageEnvelopeConverter messageConverter;
        private readonly IProtocolSender sender;
        private readonly IVimApiListener apiListener;

        public NexoRequestHandler(NexoSession session, NexoMessageEnvelopeConverter messageConverter,
            IProtocolSender sender, IVimApiListener apiListener)
        {
            this.session = session;
            this.messageConverter = messageConverter;
            this.sender = sender;
            this.apiListener = apiListener;
        }


        /// <summary>
        /// A message class other than Device, Service or Event matches no case and is ignored
        /// without a log entry.
        /// </summary>
        public void Handle(NexoSaleToPOIRequest request)
        {
            switch (request.MessageHeader.MessageClass)
            {
                case MessageClass.Device:
                    HandleReceivedDeviceRequest(request);
                    break;
                case MessageClass.Service:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Handling of received service request not implemented",
                        request.MessageHeader.POIID, request.MessageHeader.SaleID);
                    break;
                case MessageClass.Event:
                    HandleReceivedEventNotification(request);
                    break;
            }
        }

        private void HandleReceivedDeviceRequest(NexoSaleToPOIRequest deviceRequest)
        {
            if (IsAllowedToHandleDeviceRequest(deviceRequest))
            {
                HandleDeviceRequest(deviceRequest);
            }
            else
            {
                SendNotAllowedAsResponse(deviceRequest);
            }
        }

        private bool IsAllowedToHandleDeviceRequest(NexoSaleToPOIRequest deviceRequest)
        {
            // The && short-circuits, so the session's ServiceRequest is only read when a service
            // dialogue is in progress.
            return session.IsServiceDialogueInProgress() && HasDeviceRequestSameServiceIdAsServiceRequest(deviceRequest);
        }

        private bool HasDeviceRequestSameServiceIdAsServiceRequest(NexoSaleToPOIRequest deviceRequest)
        {
            // A null or empty ServiceID never matches, even if the service request in progress
            // also lacks one.
            return deviceRequest.MessageHeader.ServiceID != null && deviceRequest.MessageHeader.ServiceID.Length > 0 && 
                   IsMatchingServiceIdWithServiceRequestInProgress(deviceRequest.MessageHeader.ServiceID);
        }

        private bool IsMatchingServiceIdWithServiceRequestInProgress(string serviceID)
        {
            var serviceRequest = GetServiceRequestInProgress();
            // The comparison ignores case under the current culture, so "ab1" matches "AB1".
            return string.Equals(serviceID, serviceRequest.MessageHeader.ServiceID, System.StringComparison.CurrentCultureIgnoreCase);
        }

        private NexoSaleToPOIRequest GetServiceRequestInProgress()
        {
            return session.ServiceRequest;
        }

        private void HandleDeviceRequest(NexoSaleToPOIRequest deviceRequest)
        {
            switch (deviceRequest.MessageHeader.MessageCategory)
            {
                case MessageCategory.Input:
                    HandleInputRequest(deviceRequest);
                    break;
                case MessageCategory.Display:
                    HandleDisplayRequest(deviceRequest);
                    break;
                case MessageCategory.Print:
                    HandlePrintRequest(deviceRequest);
                    break;
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled device request category: '{2}'",
                        deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID, deviceRequest.MessageHeader.MessageCategory);
                    break;
            }
        }

        private void HandleInputRequest(NexoSaleToPOIRequest deviceRequest)
        {
            // The service timer is adjusted before the input handler is created and the device
            // timer is started.
            StopOrResetServiceTimer(deviceRequest);

            EcrInputHandler ecrInputHandler = new EcrInputHandler(sender, deviceRequest.MessageHeader, deviceRequest.InputRequest);

            StartInputDeviceRequestTimer(deviceRequest, ecrInputHandler);

            InputRequestHandler.Handle(session, deviceRequest.MessageHeader, deviceRequest.InputRequest, ecrInputHandler);
        }

        /// <summary>
        /// Example: a MaxInputTime of 30 resets the service timer to 90 seconds. When MaxInputTime
        /// is missing or 0, the service timer is stopped instead, since the input may wait
        /// indefinitely.
        /// </summary>
        private void StopOrResetServiceTimer(NexoSaleToPOIRequest deviceRequest)
        {
            int inputTimeout = GetInputTimeout(deviceRequest.InputRequest);

            if (inputTimeout == 0)
            {
                StopServiceTimer();
            }
            else
            {
                ResetServiceTimer(inputTimeout);
            }
        }

        private int GetInputTimeout(InputRequest inputRequest)
        {
            // A missing InputData or a missing MaxInputTime both yield 0.
            return inputRequest.InputData?.MaxInputTime ?? 0;
        }

        private void StopServiceTimer()
        {
            sender.StopTimer(ProtocolMessageType.Service);
        }

        private void ResetServiceTimer(int extraTimeoutInSeconds)
        {
            // A fixed 60 seconds is added to the extra time. Display and print requests pass 0,
            // which gives 60 seconds.
            sender.ResetTimer(ProtocolMessageType.Service, 60 + extraTimeoutInSeconds);
        }

        private void StartInputDeviceRequestTimer(NexoSaleToPOIRequest request, ITimeoutListener timeoutListener)
        {
            int inputTimeout = GetInputTimeout(request.InputRequest);

            if (inputTimeout == 0) return; // Requests waiting indefinitely for user input do not have any timeout

            // The timeout handler wraps the ECR input handler so it can act on both the request
            // and the input handler. The device timer runs for MaxInputTime seconds and is keyed
            // by SaleID.
            ITimeoutListener listener = new InputRequestTimeoutHandler(sender, request.MessageHeader, request.InputRequest, timeoutListener);
            ProtocolTimeout timeout = NexoProtocolHandler.CreateProtocolTimeout(ProtocolMessageType.Device, inputTimeout, listener, request.MessageHeader.SaleID);
            sender.StartTimer(timeout);
        }

        private void HandleDisplayRequest(NexoSaleToPOIRequest deviceRequest)
        {
            // Any display request restarts the service timer at 60 seconds.
            ResetServiceTimer(0);

            // The success response is sent before DisplayRequestHandler runs, so the terminal gets
            // its reply whatever the local handling does.
            if (IsDisplayResponseRequired(deviceRequest.DisplayRequest))
            {
                SendDisplayResponse(deviceRequest);
            }

            DisplayRequestHandler.Handle(session, deviceRequest.MessageHeader, deviceRequest.DisplayRequest);
        }

        private bool IsDisplayResponseRequired(DisplayRequest displayRequest)
        {
            foreach (var displayOutput in displayRequest.DisplayOutput)
            {
                // An output with no flag counts as needing a response, and one such output is
                // enough. An empty DisplayOutput list needs no response.
                if (!displayOutput.ResponseRequiredFlag.HasValue || displayOutput.ResponseRequiredFlag == true) return true;
            }
            return false;
        }

        private void SendDisplayResponse(NexoSaleToPOIRequest deviceRequest)
        {
            NexoSaleToPOIResponse response =
                DisplayResponseCreator.CreateSuccessResponseNexo(deviceRequest.MessageHeader, deviceRequest.DisplayRequest);

            string nexoJson = messageConverter.ConvertResponseToJson(response);

            sender.SendMessage(nexoJson, null);
        }

        private void HandlePrintRequest(NexoSaleToPOIRequest deviceRequest)
        {
            ResetServiceTimer(0);

            // Only in Immediate mode is a success response sent here, before local printing
            // starts. In other modes no response is sent by this method.
            if (IsImmediatePrintResponseRequired(deviceRequest.PrintRequest))
            {
                SendImmediatePrintResponse(deviceRequest);
            }

            // The ECR-side print handler gets the sender and the request's header, so it can
            // answer through the same channel.
            EcrPrintHandler handler = new EcrPrintHandler(sender, deviceRequest.MessageHeader, deviceRequest.PrintRequest);

            PrintRequestHandler.Handle(session, deviceRequest.MessageHeader, deviceRequest.PrintRequest, handler);

        }

        private bool IsImmediatePrintResponseRequired(PrintRequest printRequest)
        {
            return printRequest.PrintOutput.ResponseMode == ResponseMode.Immediate;
        }

        private void SendImmediatePrintResponse(NexoSaleToPOIRequest deviceRequest)
        {
            NexoSaleToPOIResponse response =
                PrintResponseCreator.CreateSuccessResponseNexo(deviceRequest.MessageHeader, deviceRequest.PrintRequest);

            string nexoJson = messageConverter.ConvertResponseToJson(response);

            sender.SendMessage(nexoJson, null);
        }

        /// <summary>
        /// Input requests always get a failure response. Display and print requests get one only
        /// when they expect a response. Each failure response uses ErrorCondition.NotAllowed with
        /// the same error text.
        /// </summary>
        private void SendNotAllowedAsResponse(NexoSaleToPOIRequest request)
        {
            string errorInformation = "Forbidden request, not part of service dialogue";

            if (request.MessageHeader.MessageCategory == MessageCategory.Input)
            {
                NexoSaleToPOIResponse response =
                    InputResponseCreator.CreateFailureResponseNexo(request.MessageHeader, request.InputRequest, ErrorCondition.NotAllowed, errorInformation);

                string nexoJson = messageConverter.ConvertResponseToJson(response);

                sender.SendMessage(nexoJson, null);
            }
            else if (request.MessageHeader.MessageCategory == MessageCategory.Display)
            {
                if (IsDisplayResponseRequired(request.DisplayRequest))
                {
                    NexoSaleToPOIResponse response =
                        DisplayResponseCreator.CreateFailureResponseNexo(request.MessageHeader, request.DisplayRequest, ErrorCondition.NotAllowed, errorInformation);

                    string nexoJson = messageConverter.ConvertResponseToJson(response);

                    sender.SendMessage(nexoJson, null);
                }
                else
                {
                    logger.Debug("TerminalId: {0}, EcrId: {1}, Discarding display request without sending response",
                        request.MessageHeader.POIID, request.MessageHeader.SaleID);
                }
            }
            else if (request.MessageHeader.MessageCategory == MessageCategory.Print)
            {
                if (IsPrintResponseRequired(request.PrintRequest))
                {
                    NexoSaleToPOIResponse response =
                        PrintResponseCreator.CreateFailureResponseNexo(request.MessageHeader, request.PrintRequest, ErrorCondition.NotAllowed, errorInformation);

                    string nexoJson = messageConverter.ConvertResponseToJson(response);

                    sender.SendMessage(nexoJson, null);
                }
                else
                {
                    logger.Warn("TerminalId: {0}, EcrId: {1}, Discarding print request without sending response",
                        request.MessageHeader.POIID, request.MessageHeader.SaleID);
                }
                
            }
            else
            {
                // Any other category is only logged, and no response is sent.
                logger.Error("TerminalId: {0}, EcrId: {1}, NotAllowed response not implemented for message category: '{2}'",
                    request.MessageHeader.POIID, request.MessageHeader.SaleID, request.MessageHeader.MessageCategory);
            }
        }

        private bool IsPrintResponseRequired(PrintRequest printRequest)
        {
            // This check is broader than IsImmediatePrintResponseRequired. Every response mode
            // except NotRequired counts, so a forbidden print request in Immediate or any other
            // mode receives a failure response.
            return printRequest.PrintOutput.ResponseMode != ResponseMode.NotRequired;
        }

        private void HandleReceivedEventNotification(NexoSaleToPOIRequest request)
        {
            // Events are not subject to the service-dialogue check. Both the API listener and the
            // sender are passed on with the session.
            EventNotificationHandler.Handle(session, request.MessageHeader, request.EventNotification, apiListener, sender);
        }
    }
}
