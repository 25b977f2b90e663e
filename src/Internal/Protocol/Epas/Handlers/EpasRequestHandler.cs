/*
 * Handles requests that arrive from the terminal and routes them by message class. A device
 * request is acted on only while a service dialogue is open and its ServiceID matches the open
 * service request. Otherwise it is answered with a NotAllowed failure, where its category and
 * response settings call for one. Input, display and print requests each adjust the shared service
 * timer through the sender, may send an immediate response, and then pass the request to their own
 * handler. Event notifications go to their handler together with the API listener. Service
 * requests from the terminal are only logged.
 */
using NLog;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Handlers.Request;
using MessageCategory = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.MessageCategory;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers
{
    internal class EpasRequestHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasRequestHandler).ToString());
        private readonly EpasSession session;
        private readonly EpasMessageEnvelopeConverter messageConverter;
        private readonly IProtocolSender sender;
        /// <summary>
        /// Used only when passing event notifications on.
        /// </summary>
        private readonly IVimApiListener apiListener;

        public EpasRequestHandler(EpasSession session, EpasMessageEnvelopeConverter messageConverter, IProtocolSender sender,
            IVimApiListener apiListener)
        {
            this.session = session;
            this.messageConverter = messageConverter;
            this.sender = sender;
            this.apiListener = apiListener;
        }

        public void Handle(EpasSaleToPOIRequest request)
        {
            // A message class other than Device, Service or Event matches no case and is dropped
            // without a log entry.
            switch (request.MessageHeader.MessageClass)
            {
                case MessageClass.Device:
                    HandleReceivedDeviceRequest(request);
                    break;

                case MessageClass.Service:
                    // No response is sent back for a service request from the terminal.
                    logger.Error("TerminalId: {0}, EcrId: {1}, Handling of received service request not implemented", request.MessageHeader.POIID, request.MessageHeader.SaleID);
                    break;

                case MessageClass.Event:
                    HandleReceivedEventNotification(request);
                    break;
            }
        }

        private void HandleReceivedDeviceRequest(EpasSaleToPOIRequest deviceRequest)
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

        private bool IsAllowedToHandleDeviceRequest(EpasSaleToPOIRequest deviceRequest)
        {
            // The && short-circuit matters here: the ServiceID match reads session.ServiceRequest,
            // so it runs only once a service dialogue is known to be in progress.
            return session.IsServiceDialogueInProgress() && HasDeviceRequestSameServiceIdAsServiceRequest(deviceRequest);
        }

        private bool HasDeviceRequestSameServiceIdAsServiceRequest(EpasSaleToPOIRequest deviceRequest)
        {
            // A missing or empty ServiceID is rejected before any comparison. Matching ignores
            // case under the current culture, so "ab1" matches "AB1".
            return deviceRequest.MessageHeader.ServiceID != null && deviceRequest.MessageHeader.ServiceID.Length > 0 &&
                IsMatchingServiceIdWithServiceRequestInProgress(deviceRequest.MessageHeader.ServiceID);
        }

        private bool IsMatchingServiceIdWithServiceRequestInProgress(string serviceID)
        {
            var serviceRequestInProgress = GetServiceRequestInProgress();
            return string.Equals(serviceID, serviceRequestInProgress.MessageHeader.ServiceID,
                System.StringComparison.CurrentCultureIgnoreCase);
        }

        private EpasSaleToPOIRequest GetServiceRequestInProgress()
        {
            return session.ServiceRequest;
        }

        private void HandleDeviceRequest(EpasSaleToPOIRequest deviceRequest)
        {
            // A category other than Input, Display or Print is logged, and no response is sent.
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
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled device request category: '{2}'", deviceRequest.MessageHeader.POIID,
                        deviceRequest.MessageHeader.SaleID, deviceRequest.MessageHeader.MessageCategory);
                    break;
            }
        }

        private void HandleInputRequest(EpasSaleToPOIRequest deviceRequest)
        {
            // The service timer is changed before the device timer starts and before the request
            // is handed on.
            StopOrResetServiceTimer(deviceRequest);

            var ecrInputHandler = new EcrInputHandler(sender, deviceRequest.MessageHeader, deviceRequest.InputRequest);

            StartInputDeviceRequestTimer(deviceRequest, ecrInputHandler);

            InputRequestHandler.Handle(session, deviceRequest.MessageHeader, deviceRequest.InputRequest, ecrInputHandler);
        }

        private void StopOrResetServiceTimer(EpasSaleToPOIRequest deviceRequest)
        {
            var inputTimeout = GetInputTimeout(deviceRequest.InputRequest);
            // With no input time limit, the service timer is stopped, and
            // StartInputDeviceRequestTimer starts no device timer, so no timeout runs while the
            // input is pending.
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
            // A null InputData or a null MaxInputTime both count as 0, meaning no limit.
            return inputRequest.InputData?.MaxInputTime ?? 0;
        }

        private void StopServiceTimer()
        {
            sender.StopTimer(ProtocolMessageType.Service);
        }

        private void ResetServiceTimer(int extraTimeoutInSeconds)
        {
            // The service timeout is reset to a 60-second base plus the extra time. For example,
            // MaxInputTime 30 gives 90 seconds, and a display or print request gives 60.
            sender.ResetTimer(ProtocolMessageType.Service, 60 + extraTimeoutInSeconds);
        }

        private void StartInputDeviceRequestTimer(EpasSaleToPOIRequest request, ITimeoutListener timeoutListener)
        {
            var inputTimeout = GetInputTimeout(request.InputRequest);
            if (inputTimeout == 0)
            {
                return;
            }

            // Wraps ecrInputHandler so that the expiry of this device timer reaches the same
            // object that handles the input.
            var epasTimeoutListener = new InputRequestTimeoutHandler(sender, request.MessageHeader, request.InputRequest, timeoutListener);
            var timeout = EpasProtocolHandler.CreateProtocolTimeout(ProtocolMessageType.Device, inputTimeout, epasTimeoutListener, request.MessageHeader.SaleID);
            sender.StartTimer(timeout);
        }

        private void HandleDisplayRequest(EpasSaleToPOIRequest deviceRequest)
        {
            // Display requests carry no time limit of their own, so the service timer only goes
            // back to its 60-second base.
            ResetServiceTimer(0);

            // The success response goes out before the display content is handled.
            if (IsDisplayResponseRequired(deviceRequest.DisplayRequest))
            {
                SendDisplayResponse(deviceRequest);
            }

            DisplayRequestHandler.Handle(session, deviceRequest.MessageHeader, deviceRequest.DisplayRequest);
        }

        private bool IsDisplayResponseRequired(DisplayRequest displayRequest)
        {
            // An output whose flag is null counts as needing a response. An empty DisplayOutput
            // list returns false, so no response is sent.
            foreach (var displayData in displayRequest.DisplayOutput)
            {
                if (displayData.ResponseRequiredFlag == null || (bool)displayData.ResponseRequiredFlag)
                {
                    return true;
                }
            }
            return false;
        }

        private void SendDisplayResponse(EpasSaleToPOIRequest deviceRequest)
        {
            var response = DisplayResponseCreator.CreateSuccessResponseEpas(deviceRequest.MessageHeader, deviceRequest.DisplayRequest);
            var json = messageConverter.ConvertResponseToJson(response);
            // The response is sent with no timeout, so no timer is started for it.
            sender.SendMessage(json, null);
        }

        private void HandlePrintRequest(EpasSaleToPOIRequest deviceRequest)
        {
            ResetServiceTimer(0);

            // Only Immediate mode is answered here. For any other mode, this method sends nothing
            // before handing the request on.
            if (IsImmediatePrintResponseRequired(deviceRequest.PrintRequest))
            {
                SendImmediatePrintResponse(deviceRequest);
            }

            var ecrPrintHandler = new EcrPrintHandler(sender, deviceRequest.MessageHeader, deviceRequest.PrintRequest);

            PrintRequestHandler.Handle(session, deviceRequest.MessageHeader, deviceRequest.PrintRequest, ecrPrintHandler);
        }

        private bool IsImmediatePrintResponseRequired(PrintRequest printRequest)
        {
            return printRequest.PrintOutput.ResponseMode == ResponseMode.Immediate;
        }

        private void SendImmediatePrintResponse(EpasSaleToPOIRequest deviceRequest)
        {
            var response = PrintResponseCreator.CreateSuccessResponseEpas(deviceRequest.MessageHeader, deviceRequest.PrintRequest);
            var json = messageConverter.ConvertResponseToJson(response);
            sender.SendMessage(json, null);
        }

        private void SendNotAllowedAsResponse(EpasSaleToPOIRequest request)
        {
            // Input requests always get the failure response. Display and print requests get it
            // only when their own settings ask for a response; otherwise they are dropped with a
            // log entry.
            var errorCondition = ErrorCondition.NotAllowed;
            var errorText = "Forbidden request, not part of service dialogue";

            if (request.MessageHeader.MessageCategory == MessageCategory.Input)
            {
                var response = InputResponseCreator.CreateFailureResponseEpas(request.MessageHeader, request.InputRequest, errorCondition, errorText);

                var json = messageConverter.ConvertResponseToJson(response);
                sender.SendMessage(json, null);
            }
            else if (request.MessageHeader.MessageCategory == MessageCategory.Display)
            {
                if (IsDisplayResponseRequired(request.DisplayRequest))
                {
                    var response = DisplayResponseCreator.CreateFailureResponseEpas(request.MessageHeader, request.DisplayRequest, errorCondition, errorText);

                    var json = messageConverter.ConvertResponseToJson(response);
                    sender.SendMessage(json, null);
                }
                else
                {
                    logger.Debug("TerminalId: {0}, EcrId: {1}, Discarding display request without sending response", request.MessageHeader.POIID, request.MessageHeader.SaleID);
                }
            }
            else if (request.MessageHeader.MessageCategory == MessageCategory.Print)
            {
                // This check differs from IsImmediatePrintResponseRequired: every mode except
                // NotRequired gets the NotAllowed response here, not only Immediate.
                if (IsPrintResponseRequired(request.PrintRequest))
                {
                    var response = PrintResponseCreator.CreateFailureResponseEpas(request.MessageHeader, request.PrintRequest, errorCondition, errorText);

                    var json = messageConverter.ConvertResponseToJson(response);
                    sender.SendMessage(json, null);
                }
                else
                {
                    logger.Warn("TerminalId: {0}, EcrId: {1}, Discarding print request without sending response", request.MessageHeader.POIID, request.MessageHeader.SaleID);
                }
            }
            else
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, NotAllowed response not implemented for message category: '{2}'", request.MessageHeader.POIID, request.MessageHeader.SaleID, request.MessageHeader.MessageCategory);
            }
        }

        private bool IsPrintResponseRequired(PrintRequest printRequest)
        {
            return printRequest.PrintOutput.ResponseMode != ResponseMode.NotRequired;
        }

        private void HandleReceivedEventNotification(EpasSaleToPOIRequest request)
        {
            // Event notifications skip the service-dialogue check that device requests go through.
            EventNotificationHandler.Handle(session, request.MessageHeader, request.EventNotification, apiListener, sender);
        }
    }
}
