/*
 * Turns the ECR's answer to one device input request into a single protocol response. Each public
 * Input method first drops the call if the request was already answered or has timed out. It then
 * checks the argument and that the kind of answer matches the request's input command. Only then
 * does it mark the request handled, log, stop the device timer and send the matching response
 * through the sender. OnTimeout only sets the handled flag, so any input that arrives later is
 * dropped with a warning.
 */
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.Common.SignatureCapture;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol
{
    using NLog;
    using System;
    using Ixdara.Vim.Api.Listeners;
    using Ixdara.Vim.Api.Common;
    using Ixdara.Vim.Internal.Util;

    internal class EcrInputHandler : IInputReceiver, ITimeoutListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EcrInputHandler).ToString());
        private readonly IProtocolSender sender;
        private readonly MessageHeader requestHeader;
        private readonly InputRequest inputRequest;
        
        /// <summary>
        /// Set by the first accepted answer or by a timeout and never reset, so each handler
        /// answers its request at most once.
        /// </summary>
        private bool inputRequestAlreadyHandled;

        public EcrInputHandler(IProtocolSender sender, MessageHeader requestHeader, InputRequest inputRequest)
        {
            this.sender = sender;
            this.requestHeader = requestHeader;
            this.inputRequest = inputRequest;
        }

        public void InputText(string text)
        {
            // A repeated or late call is logged and returns without throwing, so an answer given
            // after a timeout produces no exception for the caller.
            if (IsInputRequestAlreadyHandled())
            {
                logger.Warn("TerminalId: {0}, EcrId: {1}, Input request already handled. Discarding input text: '{2}'",
                    requestHeader.POIID,
                    requestHeader.SaleID,
                    TextForLog(text));
                return;
            }

            // The checks come after the handled test but before the flag is set, so a rejected
            // call leaves the request open for a valid retry.
            if (text == null)
            {
                const string message = "Text input is null";
                logger.Error(message);
                throw new ArgumentNullException("text", message);
            }

            var type = GetInputTypeFromRequest();
            // Email, Password and Text commands accept text. If the request has no input command,
            // the type is null, every comparison fails and the call throws, with nothing appended
            // after the colon in the message.
            if (type != InputRequestType.Email && type != InputRequestType.Password && type != InputRequestType.Text)
            {
                const string message = "Text input not valid input for InputRequestType: ";
                var errorText = message + type;
                logger.Error(errorText);
                throw new InvalidOperationException(errorText);
            }

            // The flag is set before the send, so the request counts as answered even if sending
            // throws.
            inputRequestAlreadyHandled = true;
            LogTextEntered(text);
            StopDeviceTimer();
            sender.SendTextInputResponse(requestHeader, inputRequest, text);
        }

        public void InputSignature(Signature signature)
        {
            if (IsInputRequestAlreadyHandled())
            {
                logger.Warn("TerminalId: {0}, EcrId: {1}, Input request already handled. Discarding input signature: {2}",
                    requestHeader.POIID,
                    requestHeader.SaleID,
                    signature);
                return;
            }

            if (signature == null)
            {
                const string message = "Signature input is null";
                logger.Error(message);
                throw new ArgumentNullException("signature", message);
            }

            var type = GetInputTypeFromRequest();
            // Only a SignatureCapture command accepts a signature; a null command type throws here
            // as well.
            if (type != InputRequestType.SignatureCapture)
            {
                const string message = "Signature input not valid input for InputRequestType: ";
                var errorText = message + type;
                logger.Error(errorText);
                throw new InvalidOperationException(errorText);
            }

            inputRequestAlreadyHandled = true;
            LogSignatureSigned(signature);
            StopDeviceTimer();
            sender.SendSignatureInputResponse(requestHeader, inputRequest, signature);
        }

        public void InputConfirmation(ConfirmType confirmType)
        {
            if (IsInputRequestAlreadyHandled())
            {
                logger.Warn("TerminalId: {0}, EcrId: {1}, Input request already handled. Discarding input comfirmation: {2}",
                    requestHeader.POIID,
                    requestHeader.SaleID,
                    confirmType);
                return;
            }

            // Unlike text and signature, the confirmation value has no null check; only the
            // request type is checked.
            var type = GetInputTypeFromRequest();
            if (type != InputRequestType.Confirmation)
            {
                const string message = "Confirmation input not valid input for InputRequestType: ";
                var errorText = message + type;
                logger.Error(errorText);
                throw new InvalidOperationException(errorText);
            }

            inputRequestAlreadyHandled = true;
            LogInputConfirmation(confirmType);
            StopDeviceTimer();
            sender.SendConfirmationInputResponse(requestHeader, inputRequest, confirmType);
        }

        public void InputCancel()
        {
            if (IsInputRequestAlreadyHandled())
            {
                logger.Warn("TerminalId: {0}, EcrId: {1}, Input request already handled. Discarding input cancellation.",
                    requestHeader.POIID,
                    requestHeader.SaleID);
                return;
            }

            // Cancellation is valid for every request type, so it skips the type check and sends a
            // cancelled response with the reason "User cancellation".
            inputRequestAlreadyHandled = true;
            LogInputCancelled();
            StopDeviceTimer();
            sender.SendCancelledInputResponse(requestHeader, inputRequest, "User cancellation");
        }

        private bool IsInputRequestAlreadyHandled()
        {
            return inputRequestAlreadyHandled;
        }

        /// <summary>
        /// Returns null when the request has no InputData or no InputCommand; otherwise
        /// TypeConversionUtil maps the command to an InputRequestType.
        /// </summary>
        private InputRequestType? GetInputTypeFromRequest()
        {
            InputRequestType? type = null;

            if (inputRequest.InputData?.InputCommand != null)
            {
                type = TypeConversionUtil.ToInputType(inputRequest.InputData.InputCommand);
            }

            return type;
        }

        /// <summary>
        /// Every log line that shows entered text goes through here, including the discard warning.
        /// For a Password request it prints "****" instead, so the password is not written to the
        /// log.
        /// </summary>
        private string TextForLog(string text)
        {
            if (inputRequest != null && GetInputTypeFromRequest() == InputRequestType.Password)
            {
                return "****";
            }

            return text;
        }

        /// <summary>
        /// Stops the timer that the sender keeps for device dialogues once an answer has been
        /// accepted.
        /// </summary>
        private void StopDeviceTimer()
        {
            sender.StopTimer(ProtocolMessageType.Device);
        }

        private void LogTextEntered(string text)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Input text entered. Text: '{2}'",
                requestHeader.POIID,
                requestHeader.SaleID,
                TextForLog(text));
        }

        private void LogSignatureSigned(Signature signature)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Input signature entered. Signature: {2}",
                requestHeader.POIID,
                requestHeader.SaleID,
                signature);
        }

        private void LogInputConfirmation(ConfirmType type)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Input confirmation entered. Type: {2}",
                requestHeader.POIID,
                requestHeader.SaleID,
                type);
        }

        private void LogInputCancelled()
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Input cancelled by ECR.", requestHeader.POIID, requestHeader.SaleID);
        }

        /// <summary>
        /// A timeout only closes this handler: it sends nothing, and every later Input call is
        /// discarded.
        /// </summary>
        public void OnTimeout(TimeoutReason reason)
        {
            inputRequestAlreadyHandled = true;
        }
    }
}
