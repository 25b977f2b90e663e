/*
 * Declares the sending side of the protocol: replies to input and print requests, raw message
 * sends with a timeout, timer control per message type, and transport connection and keep-alive
 * control. Each reply method takes the request's MessageHeader and the request object it answers.
 */
using System;

using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.Common.SignatureCapture;

namespace Ixdara.Vim.Internal.Protocol {
    internal interface IProtocolSender {
        void SendTextInputResponse(MessageHeader requestHeader, InputRequest inputRequest, string inputText);

        void SendSignatureInputResponse(MessageHeader requestHeader, InputRequest inputRequest, Signature inputSignature);

        void SendConfirmationInputResponse(MessageHeader requestHeader, InputRequest inputRequest, ConfirmType inputConfirmType);

        void SendCancelledInputResponse(MessageHeader requestHeader, InputRequest inputRequest, string additionalResponse);

        void SendPrintSuccessResponse(MessageHeader requestHeader, PrintRequest printRequest);
        void SendPrintFailureResponse(MessageHeader requestHeader, PrintRequest printRequest);

        void SendMessage(String message, ProtocolTimeout timeout);
       
        void StartTimer(ProtocolTimeout timeout);

        /// <summary>
        /// StopTimer and ResetTimer select the timer by ProtocolMessageType, Device or Service,
        /// while StartTimer takes a ProtocolTimeout instead.
        /// </summary>
        void StopTimer(ProtocolMessageType type);

        void ResetTimer(ProtocolMessageType type, int timeoutInSeconds);

        void CloseTransportConnection();

        void StartTransportKeepAlive();

        void StopTransportKeepAlive();
    }
}
