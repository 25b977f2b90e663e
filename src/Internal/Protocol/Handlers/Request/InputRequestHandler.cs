/*
 * Passes terminal input requests and input-request aborts to the session's IInputRequestListener.
 * Both entry points first check the session for that listener; without one they log an error and
 * drop the message. Handle accepts only requests that have InputData and one of five input
 * commands. Those are converted to InputRequestData, and OnInputRequest is called on a new thread
 * together with the IInputReceiver. HandleEventNotificationAbort, called for a terminal Abort
 * event, sends OnInputRequestAborted carrying only the ECR and terminal IDs.
 */
namespace Ixdara.Vim.Internal.Protocol.Handlers.Request
{
    using System;
    using System.Threading;
    using Api.Common;
    using Api.DeviceRequests.Input;
    using Api.Listeners;
    using Epas.Json.TransportObjects;
    using NLog;
    using Util;

    internal static class InputRequestHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(InputRequestHandler).ToString());

        /// <summary>
        /// Conversion errors, such as an unsupported Device, are thrown here on the calling thread
        /// before any listener thread starts.
        /// </summary>
        public static void Handle(
            ISession session,
            MessageHeader header,
            InputRequest request,
            IInputReceiver inputReceiver)
        {
            if (!HasInputRequestListener(session))
            {
                logger.Error(
                    "TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received InputRequest. No InputRequestListener available",
                    header.POIID,
                    header.SaleID);
                return;
            }

            var inputRequestListener = GetInputRequestListener(session);

            HandleInput(header, request, inputRequestListener, inputReceiver);
        }

        /// <summary>
        /// Abort events carry no request body here, so the aborted data holds just the two IDs
        /// passed in.
        /// </summary>
        public static void HandleEventNotificationAbort(
            ISession session,
            string ecrId,
            string terminalId)
        {
            if (!HasInputRequestListener(session))
            {
                logger.Error(
                    "TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received InputRequest abort event. No InputRequestListener available",
                    terminalId,
                    ecrId);
                return;
            }

            var inputRequestListener = GetInputRequestListener(session);

            HandleInputAbort(ecrId, terminalId, inputRequestListener);
        }

        /// <summary>
        /// The listener is looked up from the session on every call rather than kept by this class.
        /// </summary>
        private static bool HasInputRequestListener(ISession session)
        {
            return session.HasListener<IInputRequestListener>();
        }

        private static IInputRequestListener GetInputRequestListener(ISession session)
        {
            return session.GetListener<IInputRequestListener>();
        }

        private static void HandleInput(
            MessageHeader header,
            InputRequest request,
            IInputRequestListener listener,
            IInputReceiver inputReceiver)
        {
            // A request without InputData cannot be mapped, because every later step reads the
            // command, device and limits from it. It is logged and dropped, and this code sends no
            // reply to the terminal.
            if (request.InputData == null)
            {
                logger.Error(
                    "TerminalId: {0}, EcrId: {1}, Invalid InputRequest received. Discarding message.",
                    header.POIID,
                    header.SaleID);
                return;
            }

            // Only these five commands are forwarded; any other command is logged and dropped.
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
                    logger.Error(
                        "TerminalId: {0}, EcrId: {1}, Unhandled input command: '{2}'",
                        header.POIID,
                        header.SaleID,
                        request.InputData.InputCommand);
                    break;
            }
        }

        private static void HandleInputAbort(
            string ecrId,
            string terminalId,
            IInputRequestListener listener)
        {
            var inputRequestAbortedData = CreateInputRequestAbortedData(ecrId, terminalId);
            LogInputRequestAbortedData(inputRequestAbortedData);
            NotifyInputRequestAbortOnNewThread(listener, inputRequestAbortedData);
        }

        private static InputRequestAbortedData CreateInputRequestAbortedData(
            string ecrId,
            string terminalId)
        {
            return new InputRequestAbortedData.Builder()
                .EcrId(ecrId)
                .TerminalId(terminalId)
                .Build();
        }

        private static void LogInputRequestAbortedData(InputRequestAbortedData inputRequestAbortedData)
        {
            logger.Info(
                "TerminalId: {0}, EcrId: {1}, InputRequest abort event: {2}",
                inputRequestAbortedData.TerminalId,
                inputRequestAbortedData.EcrId,
                inputRequestAbortedData);
        }

        private static void NotifyInputRequestAbortOnNewThread(
            IInputRequestListener inputResultListener,
            InputRequestAbortedData inputRequestAbortedData)
        {
            new Thread(
                () => inputResultListener.OnInputRequestAborted(inputRequestAbortedData))
                .Start();
        }

        private static void HandleInputCommand(
            MessageHeader requestHeader,
            InputRequest inputRequest,
            IInputRequestListener listener,
            IInputReceiver inputReceiver)
        {
            var requestData = CreateInputRequestData(requestHeader, inputRequest);
            LogInputRequestData(requestData);
            NotifyInputRequestOnNewThread(listener, requestData, inputReceiver);
        }

        /// <summary>
        /// MaxInputTime is copied into TimeoutInSeconds without conversion, and MinLength,
        /// MaxLength and DefaultInputString are copied unchanged; the display output and command go
        /// through TypeConversionUtil.
        /// </summary>
        private static InputRequestData CreateInputRequestData(
            MessageHeader requestHeader,
            InputRequest inputRequest)
        {
            return new InputRequestData.Builder()
                .EcrId(requestHeader.SaleID)
                .TerminalId(requestHeader.POIID)
                .DisplayOutput(TypeConversionUtil.ToDisplayOutput(inputRequest.DisplayOutput))
                .InputType(TypeConversionUtil.ToInputType(inputRequest.InputData.InputCommand))
                .DeviceType(ToDeviceType(inputRequest.InputData))
                .TimeoutInSeconds(inputRequest.InputData.MaxInputTime)
                .MinLength(inputRequest.InputData.MinLength)
                .MaxLength(inputRequest.InputData.MaxLength)
                .DefaultInputString(inputRequest.InputData.DefaultInputString)
                .Build();
        }

        private static DeviceType ToDeviceType(InputData inputData)
        {
            // This branch cannot be reached from Handle, which returns earlier when InputData is
            // null.
            if (inputData == null)
            {
                var illegalDeviceMessage = "Illegal device for InputRequest: null";
                logger.Error(illegalDeviceMessage);
                throw new ArgumentException(illegalDeviceMessage);
            }

            // Only CashierInput, CustomerInput and CashierDisplay are accepted. Any other device
            // throws ArgumentException, which ends the request before it is logged or passed to
            // the listener.
            switch (inputData.Device)
            {
                case Device.CashierInput:
                    return DeviceType.CashierInput;
                case Device.CustomerInput:
                    return DeviceType.CustomerInput;
                case Device.CashierDisplay:
                    return DeviceType.CashierDisplay;
                default:
                    var illegalDeviceMessage = string.Format("Illegal device for InputRequest: '{0}'", inputData.Device);
                    logger.Error(illegalDeviceMessage);
                    throw new ArgumentException(illegalDeviceMessage);
            }
        }

        private static void LogInputRequestData(InputRequestData data)
        {
            logger.Info(
                "TerminalId: {0}, EcrId: {1}, InputRequest: {2}",
                data.TerminalId,
                data.EcrId,
                data);
        }

        /// <summary>
        /// The listener receives inputReceiver alongside the data, and this handler sends no
        /// response itself. The thread is not joined, so Handle returns as soon as it starts.
        /// </summary>
        private static void NotifyInputRequestOnNewThread(
            IInputRequestListener listener,
            InputRequestData requestData,
            IInputReceiver inputReceiver)
        {
            new Thread(
                () => listener.OnInputRequest(requestData, inputReceiver))
                .Start();
        }
    }
}
