/*
 * Routes each request that the terminal sends to the ECR by its message class. Event notifications
 * go to an EventNotificationHandler, and service requests are only logged. Device requests are
 * handled only while a sale service dialogue is in progress and only if their ServiceID matches
 * the one in the session's current service request. A device request that fails this check gets a
 * NotAllowed failure response where the category requires a response. An accepted device request
 * first adjusts the service timer for its category, then may send an early response, and then goes
 * to the input, display or print handler.
 */
using NLog;
using System;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Handlers.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers
{
    internal class RequestHandler
    {
        private readonly EpasSession session;
        private readonly IEpasProtocolSender sender;
        private readonly IVimApiListener apiListener;

        private static readonly Logger logger =
            LogManager.GetLogger(typeof(RequestHandler).ToString());

        public RequestHandler(EpasSession session, EpasProtocolEventQueue sender, IVimApiListener apiListener)
        {
            this.session = session;
            this.sender = sender;
            this.apiListener = apiListener;
        }

        /// <summary>
        /// Classes not listed in the switch are ignored without logging.
        /// </summary>
        public void Handle(SaleToPOIRequest request)
        {
            switch (request.MessageHeader.MessageClass)
            {
                case MessageClass.Device:
                    HandleReceivedDeviceRequest(request);
                    return;

                case MessageClass.Service:
                    logger.Error("TerminalId:{0} EcrId:{1} Handling of received service request not implemented", request.MessageHeader.POIID, request.MessageHeader.SaleID);
                    return;

                case MessageClass.Event:
                    HandleReceivedEventNotification(request);
                    return;
            }
        }

        private void HandleReceivedEventNotification(SaleToPOIRequest request)
        {
            EventNotificationHandler eventHandler = new EventNotificationHandler(session, sender, apiListener);
            eventHandler.Handle(request.EventNotification, request.MessageHeader);
        }

        private void HandleReceivedDeviceRequest(SaleToPOIRequest deviceRequest)
        {
            if (IsAllowedToHandleDeviceRequest(deviceRequest))
                HandleDeviceRequest(deviceRequest);
            else
                SendNotAllowedAsResponse(deviceRequest);
        }

        private void SendNotAllowedAsResponse(SaleToPOIRequest request)
        {
            // Input requests always get this failure response. Display and print requests get it
            // only when their response mode or flags ask for a response. Other categories are only
            // logged.
            string errorMessage = "Forbidden request, not part of service dialog";
            if (request.MessageHeader.MessageCategory == MessageCategory.Input)
            {
                SaleToPOIResponse response = InputResponseCreator.CreateFailureResponse(request, ErrorCondition.NotAllowed, errorMessage);
                sender.SendResponse(response);
            }
            else if (request.MessageHeader.MessageCategory == MessageCategory.Display)
            {
                if (IsDisplayResponseRequired(request.DisplayRequest))
                {
                    SaleToPOIResponse response = DisplayResponseCreator.CreateFailureResponse(request, ErrorCondition.NotAllowed, errorMessage);
                    sender.SendResponse(response);
                }
                else
                {
                    logger.Debug("TerminalId:{0} EcrId:{1} Discarding display request without sending response", request.MessageHeader.POIID, request.MessageHeader.SaleID);
                }
            }
            else if (request.MessageHeader.MessageCategory == MessageCategory.Print)
            {
                if (IsPrintResponseRequired(request.PrintRequest))
                {
                    SaleToPOIResponse response = PrintResponseCreator.CreateFailureResponse(request, ErrorCondition.NotAllowed, errorMessage);
                    sender.SendResponse(response);
                }
                else
                {
                    logger.Warn("TerminalId:{0} EcrId:{1} Discarding print request without sending response", request.MessageHeader.POIID, request.MessageHeader.SaleID);
                }
            }
            else
            {
                logger.Error("TerminalId:{0} EcrId:{1} NotAllowed response not implemented for message category:{2}", request.MessageHeader.POIID, request.MessageHeader.SaleID, request.MessageHeader.MessageCategory);
            }
        }

        private void HandleDeviceRequest(SaleToPOIRequest deviceRequest)
        {
            switch (deviceRequest.MessageHeader.MessageCategory)
            {
                case MessageCategory.Input:
                    // An input request can take as long as the user needs, so the service timer is
                    // stretched by MaxInputTime or stopped. Display and print requests just
                    // restart the timer at the default length.
                    StopOrResetServiceTimer(deviceRequest);
                    HandleInputRequest(deviceRequest);
                    return;

                case MessageCategory.Display:
                    ResetServiceTimer(0);
                    HandleDisplayRequest(deviceRequest);
                    return;

                case MessageCategory.Print:
                    ResetServiceTimer(0);
                    HandlePrintRequest(deviceRequest);
                    return;

                default:
                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled device request category:{2}", deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID, deviceRequest.MessageHeader.MessageCategory);
                    return;
            }
        }

        /// <summary>
        /// A MaxInputTime that is 0 or missing stops the service timer. A value of 30 resets it to
        /// DefaultTimeOutInSeconds + 30.
        /// </summary>
        private void StopOrResetServiceTimer(SaleToPOIRequest deviceRequest)
        {
            int inputTimeout = GetInputTimeout(deviceRequest);
            if (inputTimeout == 0)
                StopServiceTimer();
            else
                ResetServiceTimer(inputTimeout);
        }

        private void StopServiceTimer()
        {
            sender.StopTimer(ProtocolMessageType.Service);
        }

        private void ResetServiceTimer(int extraTimeoutInSeconds)
        {
            sender.ResetTimer(ProtocolMessageType.Service, EpasSession.DefaultTimeOutInSeconds + extraTimeoutInSeconds);
        }

        private int GetInputTimeout(SaleToPOIRequest deviceRequest)
        {
            // Any missing link in the chain (no input request, no input data or no MaxInputTime)
            // gives 0, which callers read as "no input timeout".
            return deviceRequest?.InputRequest?.InputData?.MaxInputTime ?? 0;
        }

        private void HandlePrintRequest(SaleToPOIRequest deviceRequest)
        {
            // With Immediate mode, success is reported before printing starts. The print handler
            // still runs in either case.
            if (IsImmediatePrintResponseRequired(deviceRequest.PrintRequest))
            {
                SendImmediatePrintResponse(deviceRequest);
            }

            PrintRequestHandler printHandler = new PrintRequestHandler(new EpasProtocolPrintHandler(sender, deviceRequest), session);
            printHandler.Handle(deviceRequest.PrintRequest, deviceRequest.MessageHeader);
        }

        private bool IsImmediatePrintResponseRequired(PrintRequest printRequest)
        {
            return printRequest.PrintOutput.ResponseMode == ResponseMode.Immediate;
        }

        private void SendImmediatePrintResponse(SaleToPOIRequest deviceRequest)
        {
            SaleToPOIResponse responseToSend = PrintResponseCreator.CreateSuccessResponse(deviceRequest);
            sender.SendResponse(responseToSend);
        }

        private bool IsPrintResponseRequired(PrintRequest printRequest)
        {
            // Immediate and any other mode except NotRequired count as requiring a response. This
            // check is used only for rejected requests.
            return printRequest.PrintOutput.ResponseMode != ResponseMode.NotRequired;
        }

        private void HandleInputRequest(SaleToPOIRequest deviceRequest)
        {
            EpasProtocolInputHandler protocolInputHandler = new EpasProtocolInputHandler(sender, deviceRequest);

            // The device timer is started before the input dialog begins. It wraps
            // protocolInputHandler, so the timeout can be reported through the same handler that
            // would send the input response.
            StartInputDeviceRequestTimer(deviceRequest, protocolInputHandler);

            InputRequestHandler inputDialog = new InputRequestHandler(session);
            inputDialog.Handle(deviceRequest.MessageHeader, deviceRequest.InputRequest, protocolInputHandler);
        }

        private void HandleDisplayRequest(SaleToPOIRequest deviceRequest)
        {
            // Success is sent before the display handler runs, so the terminal gets its response
            // no matter how the display goes.
            if (IsDisplayResponseRequired(deviceRequest.DisplayRequest))
            {
                SendDisplayResponse(deviceRequest);
            }
            DisplayRequestHandler displayHandler = new DisplayRequestHandler(session);
            displayHandler.Handle(deviceRequest.DisplayRequest, deviceRequest.MessageHeader);
        }

        /// <summary>
        /// One output that asks for a response is enough. A missing flag counts as asking for one.
        /// An empty DisplayOutput list gives false.
        /// </summary>
        private bool IsDisplayResponseRequired(DisplayRequest displayRequest)
        {
            foreach (DisplayOutput displayOutput in displayRequest.DisplayOutput)
            {
                if (displayOutput.ResponseRequiredFlag == null || displayOutput.ResponseRequiredFlag == true)
                    return true;
            }
            return false;
        }

        private void SendDisplayResponse(SaleToPOIRequest deviceRequest)
        {
            SaleToPOIResponse responseToSend = DisplayResponseCreator.CreateSuccessResponse(deviceRequest);
            sender.SendResponse(responseToSend);
        }

        /// <summary>
        /// The device timer runs for MaxInputTime alone, without the default timeout added. No
        /// device timer is started when MaxInputTime is 0 or missing.
        /// </summary>
        private void StartInputDeviceRequestTimer(SaleToPOIRequest request, ITimeoutListener timeoutListener)
        {
            int extraTimeoutInSeconds = GetInputTimeout(request);
            if (extraTimeoutInSeconds == 0) return;

            ITimeoutListener inputTimeoutListener = new InputRequestTimeoutHandler(sender, request, timeoutListener);
            sender.StartTimer(ProtocolMessageType.Device, extraTimeoutInSeconds, inputTimeoutListener, request.MessageHeader.SaleID);
        }

        private bool IsAllowedToHandleDeviceRequest(SaleToPOIRequest deviceRequest)
        {
            // The order matters: the ServiceID comparison reads SaleServiceRequest, so it runs
            // only after the dialogue check has passed.
            return IsSaleServiceDialogueInProgress() && HasDeviceRequestSameServiceIdAsServiceRequest(deviceRequest);
        }

        private bool HasDeviceRequestSameServiceIdAsServiceRequest(SaleToPOIRequest deviceRequest)
        {
            // A null or empty ServiceID is rejected before any comparison.
            return deviceRequest.MessageHeader.ServiceID != null && deviceRequest.MessageHeader.ServiceID.Length > 0
                && IsMatchingServiceIdWithServiceRequestInProgress(deviceRequest.MessageHeader.ServiceID);
        }

        private bool IsSaleServiceDialogueInProgress()
        {
            return session.IsSaleServiceDialogueInProgress();
        }

        private bool IsMatchingServiceIdWithServiceRequestInProgress(string serviceID)
        {
            SaleToPOIRequest request = GetServiceRequestInProgress();
            // The comparison ignores case under the current culture, so IDs that differ only in
            // letter case still match.
            return String.Equals(serviceID, request.MessageHeader.ServiceID, StringComparison.CurrentCultureIgnoreCase);
        }

        private SaleToPOIRequest GetServiceRequestInProgress()
        {
            return session.SaleServiceRequest;
        }
    }
}
