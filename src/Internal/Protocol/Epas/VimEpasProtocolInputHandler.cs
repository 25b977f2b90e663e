/*
 * Answers a single device input request from the terminal. The ECR calls one of the Input methods
 * with the text, signature, confirmation or cancellation it collected, and the handler turns that
 * into an input response built from the stored request and sends it through the sender. Each call
 * first stops the sender's Device timer. The same object is the timeout listener for the request;
 * once a timeout has been reported, every later input call is ignored, so no response follows a
 * timeout.
 */
using System;

using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Exceptions;
using Ixdara.Vim.Api.Common.SignatureCapture;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Json.NETMF;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

using NLog;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    internal class VimEpasProtocolInputHandler : IInputReceiver, ITimeoutListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(VimEpasProtocolInputHandler).ToString());

        private readonly IVimEpasProtocolSender sender;
        private readonly SaleToPOIRequest deviceRequest;
        /// <summary>
        /// Set once by OnTimeout and never cleared, so a timed-out handler stays silent for the
        /// rest of its life.
        /// </summary>
        private bool timeoutHasOccurred;

        public VimEpasProtocolInputHandler(IVimEpasProtocolSender sender, SaleToPOIRequest deviceRequest)
        {
            this.sender = sender;
            this.deviceRequest = deviceRequest;
        }

        public void InputText(string text)
        {
            // A timed-out request gets no log line, no timer stop and no response.
            if (IsInputRequestTimedOut())
            {
                return;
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
            LogInputVerified(confirmType);
            StopDeviceTimer();
            SendVerifiedInputResponse(confirmType);
        }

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
        /// Read at the start of every Input method; OnTimeout is the only writer.
        /// </summary>
        private bool IsInputRequestTimedOut()
        {
            return timeoutHasOccurred;
        }

        /// <summary>
        /// Each Send method pairs the ECR's answer with the stored deviceRequest so the creator can
        /// build the matching response.
        /// </summary>
        private void SendTextInputResponse(string text)
        {
            var inputResponse = InputResponseCreator.CreateInput(text, deviceRequest);
            sender.SendResponse(inputResponse);
        }

        private void SendSignatureInputResponse(Signature signature)
        {
            var inputResponse = InputResponseCreator.CreateSignature(signature, deviceRequest);
            sender.SendResponse(inputResponse);
        }

        private void SendVerifiedInputResponse(ConfirmType confirmType)
        {
            var inputResponse = InputResponseCreator.CreateVerification(confirmType, deviceRequest);
            sender.SendResponse(inputResponse);
        }

        private void SendCancelledInputResponse()
        {
            var inputResponse = InputResponseCreator.CreateCancelled(deviceRequest);
            sender.SendResponse(inputResponse);
        }

        /// <summary>
        /// Every input path stops the Device-type timer, not the Service one, before its response
        /// is sent.
        /// </summary>
        private void StopDeviceTimer()
        {
            sender.StopTimer(VimProtocolMessageType.Device);
        }

        /// <summary>
        /// Log lines identify the exchange by the request header's POIID and SaleID.
        /// </summary>
        private void LogTextEntered(string text)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Input text entered. Text:{2}", 
                deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID, text);
        }

        private void LogSignatureSigned(Signature signature)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Input signature entered. Signature:[{2}]", 
                deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID, signature);
        }

        private void LogInputVerified(ConfirmType type)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Input verification entered. Type:{2}", 
                deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID, type);
        }

        private void LogInputCancelled()
        {
            logger.Info("TerminalId:{0} EcrId:{1} Input cancelled by ecr.", 
                deviceRequest.MessageHeader.POIID, deviceRequest.MessageHeader.SaleID);
        }

        /// <summary>
        /// Any timeout reason counts; the reason passed in is not examined.
        /// </summary>
        public void OnTimeout(TimeoutReason reason)
        {
            timeoutHasOccurred = true;
        }
    }
}
