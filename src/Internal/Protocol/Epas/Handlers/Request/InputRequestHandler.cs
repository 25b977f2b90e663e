/*
 * Routes an input request received from a terminal to the input listener registered in the
 * session, and forwards terminal-side abort events to that same listener. Handle checks that a
 * listener exists, rejects a request without InputData, filters the input command, converts the
 * transport objects into an InputRequestData and then calls the listener on a new thread together
 * with the receiver passed in. HandleAbort follows the same check-then-notify path with an abort
 * data object. When no listener is registered, both entry points only log an error and the event
 * is dropped.
 */
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Common.Error;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using System;
using System.Threading;
using Ixdara.Vim.Internal.Util;
using Ixdara.Vim.Internal.Protocol.Epas.Exceptions;
using Ixdara.Vim.Internal.Protocol.Epas.Creators;
using NLog;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Request
{
    internal class InputRequestHandler
    {
        static readonly Logger logger = LogManager.GetLogger(typeof(InputRequestHandler).ToString());
        private readonly EpasSession session;

        public InputRequestHandler(EpasSession session)
        {
            this.session = session;
        }

        public void Handle(MessageHeader header, InputRequest request, IInputReceiver inputReceiver)
        {
            // Checked first, so nothing is converted or logged as a request when no listener can
            // take it.
            if (!HasInputRequestListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received InputRequest. No InputRequestListener available", header.POIID, header.SaleID);
                return;
            }

            IInputRequestListener inputResultListener = GetInputRequestListener();
            HandleInput(header, request, inputResultListener, inputReceiver);
        }

        public void HandleAbort(string ecrId, string terminalId)
        {
            if (!HasInputRequestListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received InputRequest abort event. No InputRequestListener available", terminalId, ecrId);
                return;
            }

            logger.Info("TerminalId:{0} EcrId:{1} Received abort event from terminal, notifying ecr... ", terminalId, ecrId);
            IInputRequestListener inputResultListener = GetInputRequestListener();
            NotifyAbort(inputResultListener, ecrId, terminalId);
        }

        private bool HasInputRequestListener()
        {
            return session.HasListener<IInputRequestListener>();
        }

        private IInputRequestListener GetInputRequestListener()
        {
            return session.GetListener<IInputRequestListener>();
        }

        private void HandleInput(MessageHeader header, InputRequest request, IInputRequestListener listener, IInputReceiver inputReceiver)
        {
            // Without InputData there is no command, device or length limits to convert, so the
            // request is logged and dropped instead.
            if (request.InputData == null)
            {
                logger.Error("TerminalId:{0} EcrId:{1} Invalid InputRequest received. InputData is missing", header.POIID, header.SaleID);
                return;
            }

            // Only these five commands reach the listener; any other command is logged as
            // unhandled and no notification is sent.
            switch (request.InputData.InputCommand)
            {
                case InputCommand.GetConfirmation:
                case InputCommand.TextString:
                case InputCommand.Password:
                case InputCommand.Email:
                case InputCommand.SignatureCapture:
                    HandleInputCommand(header, request, listener, inputReceiver);
                    break;
                default:
                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled input command:{2}", header.POIID, header.SaleID, request.InputData.InputCommand);
                    break;
            }
        }

        private void NotifyAbort(IInputRequestListener inputResultListener, string ecrId, string terminalId)
        {
            // The listener runs on its own thread, so HandleAbort returns at once and a slow
            // listener does not hold up the caller; exceptions thrown by the listener are not
            // caught here.
            Thread thread = new Thread(() => {
                inputResultListener.OnInputRequestAborted(CreateInputRequestAbortedData(ecrId, terminalId));
            });
            thread.Start();
        }

        private InputRequestAbortedData CreateInputRequestAbortedData(string ecrId, string terminalId)
        {
            return new InputRequestAbortedData.Builder().EcrId(ecrId).TerminalId(terminalId).Build();
        }

        private void HandleInputCommand(MessageHeader requestHeader, InputRequest inputRequest, IInputRequestListener listener, IInputReceiver inputReceiver)
        {
            InputRequestData requestData = CreateInputRequestData(requestHeader, inputRequest);
            LogInputRequestData(requestData);
            NotifyInputRequestOnNewThread(listener, requestData, inputReceiver);
        }

        /// <summary>
        /// Same threading as NotifyAbort: Handle returns before the listener has seen the request,
        /// and the listener answers later through inputReceiver.
        /// </summary>
        private void NotifyInputRequestOnNewThread(IInputRequestListener listener, InputRequestData requestData, IInputReceiver inputReceiver)
        {
            Thread thread = new Thread(() => {
                listener.OnInputRequest(requestData, inputReceiver);
            });
            thread.Start();
        }

        /// <summary>
        /// SaleID becomes the ECR id and POIID the terminal id; MaxInputTime is passed as the
        /// timeout in seconds, and MinLength, MaxLength and DefaultInputString are copied
        /// unchanged. ToDeviceType runs inside this chain, so an unsupported device throws here,
        /// before the request is logged or any thread is started.
        /// </summary>
        private InputRequestData CreateInputRequestData(MessageHeader requestHeader, InputRequest inputRequest)
        {
            return new InputRequestData.Builder()
                .EcrId(requestHeader.SaleID)
                .TerminalId(requestHeader.POIID)
                .DisplayOutput(ToDisplayOutput(inputRequest.DisplayOutput))
                .InputType(TypeConversionUtil.ToInputType(inputRequest.InputData.InputCommand))
                .DeviceType(ToDeviceType(inputRequest.InputData))
                .TimeoutInSeconds(inputRequest.InputData.MaxInputTime)
                .MinLength(inputRequest.InputData.MinLength)
                .MaxLength(inputRequest.InputData.MaxLength)
                .DefaultInputString(inputRequest.InputData.DefaultInputString)
                .Build();
        }

        /// <summary>
        /// Only the three devices listed are accepted; any other device value is logged and thrown
        /// as ArgumentException, which propagates out of Handle to its caller.
        /// </summary>
        private DeviceType ToDeviceType(InputData inputData)
        {
            switch (inputData.Device)
            {
                case Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Device.CashierInput:
                    return DeviceType.CashierInput;
                case Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Device.CustomerInput:
                    return DeviceType.CustomerInput;
                case Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Device.CashierDisplay:
                    return DeviceType.CashierDisplay;
                default:
                    string error = "Illegal device for InputRequest: " + inputData.Device.ToString();
                    logger.Error(error);
                    throw new ArgumentException(error);
            }
        }

        private Ixdara.Vim.Api.DeviceRequests.Display.DisplayOutput ToDisplayOutput(Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.DisplayOutput displayOutput)
        {
            return DisplayCreator.Create(displayOutput);
        }

        private void LogInputRequestData(InputRequestData data)
        {
            logger.Info("TerminalId:{0} EcrId:{1} InputRequest: {2}", data.TerminalId, data.EcrId, data);
        }
    }
}
