/*
 * Receives the ECR's answer to one device input request from the terminal and turns it into the
 * matching input response, queued through the protocol sender. Each input method first checks
 * whether the Device timeout has already fired; if it has, the input is ignored without error.
 * Otherwise the method checks that the kind of input matches the request's input command, stops
 * the Device timer and sends the response. As a timeout listener the class only records that the
 * timeout happened, and that notice arrives on another thread.
 */
using NLog;
using System;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.SignatureCapture;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    class EpasProtocolInputHandler : IInputReceiver, ITimeoutListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasProtocolInputHandler).ToString());

        private readonly IEpasProtocolSender sender;
        private readonly SaleToPOIRequest deviceRequest;
        private bool timeoutHasOccurred = false;

        public EpasProtocolInputHandler(IEpasProtocolSender sender, SaleToPOIRequest deviceRequest)
        {
            this.sender = sender;
            this.deviceRequest = deviceRequest;
        }

        /// <summary>
        /// Accepted only for Email, Password or Text requests; a null text throws before the type
        /// is checked.
        /// </summary>
        public void InputText(string text)
        {
            if (IsInputRequestTimedOut())
            {
                return;
            }

            if (text == null)
            {
                var message = "Text input is null";
                logger.Error(message);
                throw new NullReferenceException(message);
            }

            // When the request has no input command, inputType is null and fails every comparison
            // below, so the call throws InvalidOperationException.
            var inputType = GetInputTypeFromRequest();
            if (inputType != InputRequestType.Email
                && inputType != InputRequestType.Password 
                && inputType != InputRequestType.Text)
            {
                var message = "Text input not valid input for InputRequestType: " + inputType;
                logger.Error(message);
                throw new InvalidOperationException(message);
            }

            LogTextEntered(text);
            StopDeviceTimer();
            SendTextInputResponse(text);
        }

        public void InputSignature(Signature signature)
        {
            if (IsInputRequestTimedOut())
            {
                return;
            }

            if (signature == null)
            {
                var message = "Signature input is null";
                logger.Error(message);
                throw new NullReferenceException(message);
            }

            // Only a SignatureCapture request accepts a signature; a null signature throws before
            // this check.
            var inputType = GetInputTypeFromRequest();
            if (inputType != InputRequestType.SignatureCapture)
            {
                var message = "Signature input not valid input for InputRequestType: " + inputType;
                logger.Error(message);
                throw new InvalidOperationException(message);
            }

            LogSignatureSigned(signature);
            StopDeviceTimer();
            SendSignatureInputResponse(signature);
        }

        public void InputConfirmation(ConfirmType confirmType)
        {
            if (IsInputRequestTimedOut())
            {
                return;
            }

            // A request without an input command gives null here, which is not Confirmation, so
            // the call throws.
            var inputType = GetInputTypeFromRequest();
            if (inputType != InputRequestType.Confirmation)
            {
                var message = "Confirmation input not valid input for InputRequestType: " + inputType;
                logger.Error(message);
                throw new InvalidOperationException(message);
            }

            LogInputConfirmation(confirmType);
            StopDeviceTimer();
            SendConfirmationInputResponse(confirmType);
        }

        /// <summary>
        /// Unlike the other inputs, cancel is accepted for any input type, even a request without
        /// an input command. It answers with a Cancel failure response.
        /// </summary>
        public void InputCancel()
        {
            if (IsInputRequestTimedOut())
            {
                return;
            }

            LogInputCancelled();
            StopDeviceTimer();
            SendCancelledInputResponse();
        }

        /// <summary>
        /// Once the flag is set it is never cleared, so every later input on this handler is
        /// dropped.
        /// </summary>
        private bool IsInputRequestTimedOut()
        {
            return timeoutHasOccurred;
        }

        /// <summary>
        /// The null-conditional chain yields null when the request, its InputRequest, InputData or
        /// InputCommand is missing.
        /// </summary>
        private InputRequestType? GetInputTypeFromRequest()
        {
            InputRequestType? inputType = null;

            if (deviceRequest?.InputRequest?.InputData?.InputCommand != null)
            {
                inputType = deviceRequest.InputRequest.InputData.InputCommand.ToInputType();
            }

            return inputType;
        }

        private void SendTextInputResponse(string text)
        {
            var response = InputResponseCreator.CreateTextResponse(deviceRequest, text);
            sender.SendResponse(response);
        }

        private void SendSignatureInputResponse(Signature signature)
        {
            var response = InputResponseCreator.CreateSignatureResponse(deviceRequest, signature);
            sender.SendResponse(response);
        }

        private void SendConfirmationInputResponse(ConfirmType confirmType)
        {
            var response = InputResponseCreator.CreateConfirmationResponse(deviceRequest, confirmType);
            sender.SendResponse(response);
        }

        private void SendCancelledInputResponse()
        {
            var additionalResponse = "User cancellation";
            var response = InputResponseCreator.CreateFailureResponse(deviceRequest, Json.TransportObjects.Response.ErrorCondition.Cancel, additionalResponse);
            sender.SendResponse(response);
        }

        private void StopDeviceTimer()
        {
            sender.StopTimer(ProtocolMessageType.Device);
        }

        private void LogTextEntered(string text)
        {
            // Password input is masked in the log; every other text is logged as entered.
            var loggedText = GetInputTypeFromRequest() == InputRequestType.Password ? "********" : text;
            logger.Info("TerminalId:{0} EcrId:{1} Input text entered. Text:'{2}'", deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID, loggedText);
        }

        private void LogSignatureSigned(Signature signature)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Input signature entered. Signature:[{2}]", deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID, signature);
        }

        private void LogInputConfirmation(ConfirmType type)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Input verification entered. Type:{2}", deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID, type);
        }

        private void LogInputCancelled()
        {
            logger.Info("TerminalId:{0} EcrId:{1} Input cancelled by ecr.", deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID);
        }

        /// <summary>
        /// Only sets the flag; no response is sent here and the reason is not used.
        /// </summary>
        public void OnTimeout(TimeoutReason reason)
        {
            timeoutHasOccurred = true;
        }
    }
}
