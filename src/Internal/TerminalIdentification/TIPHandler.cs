/*
 * Runs the terminal-facing side of a single identification exchange. Transport callbacks and
 * outside accept or reject calls are turned into events on a blocking queue. One dedicated thread,
 * started by StartTIPHandlerThread, opens the connection and then handles those events one at a
 * time in queue order. A received UTF-8 JSON request is validated, its protocols are matched
 * against the build's supported list, and the resulting TerminalInformation is passed to the
 * listener along with a TerminalAcceptHandler for the later answer. Accept or reject then sends a
 * success or failure response. The shared TerminalsConnected counter is raised when a new terminal
 * is reported and lowered on reject.
 */
using Ixdara.Vim.Api.TerminalInformation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json;
using Ixdara.Vim.Internal.Transport.Epas;
using Ixdara.Vim.Internal.Transport.TerminalIdentification;
using NLog;
using Ixdara.Vim.Internal.Global;
using Ixdara.Vim.Api.TerminalInformation.TerminalConnection;
using Ixdara.Vim.Internal.Util;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects;

namespace Ixdara.Vim.Internal.TerminalIdentification
{
    /// <summary>
    /// Handler of TIP.
    /// </summary>
    internal class TIPHandler : ITransportConnectionListener
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(TIPHandler).ToString());

        private readonly ITransportHandler transportHandler;
        private readonly ITerminalIdentificationListener terminalIdentificationListener;

        /// <summary>
        /// Read and written only on the event-loop thread, in HandleEvent, so it needs no locking;
        /// other threads stop the loop by queuing a Terminate event instead of touching this flag.
        /// </summary>
        private bool keepRunning = true;
        /// <summary>
        /// Unbounded queue: Add may come from transport callback threads or listener threads, while
        /// Take runs only on the loop thread, which serialises all handling.
        /// </summary>
        private readonly BlockingCollection<TIPHandlerEvent> eventQueue = new BlockingCollection<TIPHandlerEvent>();

        internal TIPHandler(ITransportHandler transportHandler, ITerminalIdentificationListener terminalIdentificationListener)
        {
            this.transportHandler = transportHandler;
            this.terminalIdentificationListener = terminalIdentificationListener;

            // Registration happens here, before the thread opens the connection, so no transport
            // callback can arrive unregistered.
            transportHandler.SetTransportConnectionListener(this);
        }

        /// <summary>
        /// Only queues the decision, so the response is sent on the loop thread rather than the
        /// caller's thread.
        /// </summary>
        public void TerminalAccept(TerminalInformation terminalInformation)
        {
            TIPHandlerEvent evnt = CreateTerminalAcceptEvent(terminalInformation);
            NotifyEvent(evnt);
        }

        private TIPHandlerEvent CreateTerminalAcceptEvent(TerminalInformation terminalInformation)
        {
            return new TIPHandlerEvent(TIPHandlerEventType.TerminalAccept, null, terminalInformation);
        }

        public void TerminalReject()
        {
            TIPHandlerEvent evnt = CreateTerminalRejectEvent();
            NotifyEvent(evnt);
        }

        private TIPHandlerEvent CreateTerminalRejectEvent()
        {
            return new TIPHandlerEvent(TIPHandlerEventType.TerminalReject, null, null);
        }

        /// <summary>
        /// Creates a foreground thread, which keeps the process alive until the loop takes a
        /// Terminate event or fails.
        /// </summary>
        public void StartTIPHandlerThread()
        {
            Thread thread = new Thread(RunThread);
            thread.Start();
        }

        private void RunThread()
        {
            logger.Info("Start TerminalIdentificationHandler");

            // The connection is opened before the loop starts; callbacks arriving before the first
            // Take simply wait in the queue.
            StartListeningForRequest();
            HandleEventLoop();

            logger.Info("Exit TerminalIdentificationHandler");
        }

        private void StartListeningForRequest()
        {
            transportHandler.OpenConnection();
        }

        /// <summary>
        /// Only logs: no event is queued, so the loop keeps waiting for other events.
        /// </summary>
        public void OnConnectFailed()
        {
            // This will never happen since the handler is on the terminal side of the connection.            
            logger.Error("TerminalIdentificationHandler onConnectFailed!");
        }

        public void OnDataReceived(TransportData data)
        {
            TIPHandlerEvent evnt = CreateReceiveEvent(data);
            NotifyEvent(evnt);
        }

        private TIPHandlerEvent CreateReceiveEvent(TransportData data)
        {
            // Decoding happens on the transport's callback thread; the event carries the resulting
            // text as its Load.
            string message = BytesUtil.ConvertUTF8BytesToString(data.Bytes);
            return new TIPHandlerEvent(TIPHandlerEventType.Receive, message, null);
        }

        public void OnConnectionClosed()
        {
            TIPHandlerEvent evnt = CreateConnectionClosedEvent();
            NotifyEvent(evnt);
        }

        private TIPHandlerEvent CreateConnectionClosedEvent()
        {
            return new TIPHandlerEvent(TIPHandlerEventType.ConnectionClosed, null, null);
        }

        /// <summary>
        /// The failed data and the reason are not forwarded; the loop only learns that a send
        /// failed.
        /// </summary>
        public void OnSendFailed(TransportData data, string reason)
        {
            TIPHandlerEvent evnt = CreateSendFailedEvent();
            NotifyEvent(evnt);
        }

        private TIPHandlerEvent CreateSendFailedEvent()
        {
            return new TIPHandlerEvent(TIPHandlerEventType.SendFailed, null, null);
        }

        private void HandleEventLoop()
        {
            // The try wraps the whole loop, so any exception from a handler, the listener or
            // ChooseProtocol is logged and ends the loop for good.
            try
            {
                while (keepRunning)
                {
                    TIPHandlerEvent evnt = WaitForEvent();
                    HandleEvent(evnt);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in event loop");
            }
        }

        private void NotifyEvent(TIPHandlerEvent evnt)
        {
            // A null event is ignored rather than queued.
            if (evnt == null) { return; }

            try
            {
                // If queuing throws, the event is logged and dropped, and the loop never sees it.
                eventQueue.Add(evnt);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to put event in queue:");
            }
        }

        private TIPHandlerEvent WaitForEvent()
        {
            // Blocks the loop thread until some event is queued.
            return eventQueue.Take();
        }

        private void HandleEvent(TIPHandlerEvent tipEvent)
        {
            if (tipEvent == null) { return; }

            LogEvent(tipEvent);

            switch (tipEvent.Type)
            {
                case TIPHandlerEventType.Receive:
                    HandleReceiveEvent(tipEvent);
                    break;
                case TIPHandlerEventType.TerminalAccept:
                    HandleTerminalAcceptEvent(tipEvent);
                    break;
                case TIPHandlerEventType.TerminalReject:
                    HandleTerminalRejectEvent();
                    break;
                case TIPHandlerEventType.SendFailed:
                    HandleSendFailedEvent();
                    break;
                case TIPHandlerEventType.ConnectionClosed:
                    HandleConnectionClosedEvent();
                    break;
                case TIPHandlerEventType.Terminate:
                    // The loop exits after this event, so any events queued behind Terminate stay
                    // unhandled.
                    keepRunning = false;
                    break;
                default:
                    break;
            };
        }

        private void LogEvent(TIPHandlerEvent tipEvent)
        {
            logger.Debug("Handle event: Type: {0}, Load: {1}",
                tipEvent.Type,
                tipEvent.Load);
        }

        private void HandleReceiveEvent(TIPHandlerEvent evnt)
        {
            HandleTIPMessage(evnt.Load);
        }

        private void HandleTIPMessage(string message)
        {
            // The converter may return null; IsValidTIPMessage treats null as invalid.
            TIPMessageEnvelope tipMessageEnvelope = TIPMessageEnvelopeConverter.ConvertJsonToTIPEnvelope(message);
            if (IsValidTIPMessage(tipMessageEnvelope) == false)
            {
                logger.Error("Invalid TIP message received. Message: {0}", message);
                // The MessageFormat failure response is sent before closing, so the terminal
                // learns why it was dropped.
                SendFailureResponseToTerminal(TIPErrorCondition.MessageFormat);
                transportHandler.CloseConnection();
                return;
            }
            // A valid envelope that is not a request gets no response and the connection is
            // closed.
            if(tipMessageEnvelope.IsRequest() == false)
            {
                logger.Error("Unexpected TIP message received. Message: {0}", message);

                // Implicit "Error condition: message-sequence"
                // Close the connection.
                transportHandler.CloseConnection();
                return;
            }
            // The connection may already have been closed by an earlier step, so the request is
            // dropped quietly rather than answered on a dead connection.
            if(transportHandler.IsConnected() == false)
            {
                logger.Warn("Connection already closed. Discarding received TIP request.");
                return;
            }

            HandleReceivedRequest(tipMessageEnvelope.POIIdentificationRequest);
        }

        private bool IsValidTIPMessage(TIPMessageEnvelope tipMessageEnvelope)
        {
            return tipMessageEnvelope?.IsValid() ?? false;
        }

        private void HandleReceivedRequest(POIIdentificationRequest request)
        {
            // Assumes proper message.
            // Checks for syntax is moved to TIPMessageValidator.IsValid

            // Build a list of terminal supported protocols
            List<IntegrationProtocol> terminalSupportedProtocols = BuildTerminalSupportedProtocolsList(request);

            // Build a list of commonly supported protocols
            List<IntegrationProtocol> commonlySupportedProtocols = BuildCommonlySupportedProtocolsList(terminalSupportedProtocols);
            // An empty intersection means none of the terminal's valid protocols is in
            // VIM_SUPPORTED_PROTOCOLS; the terminal gets an UnavailableService failure.
            if (commonlySupportedProtocols.Count == 0)
            {
                logger.Error("TIP request with no supported protocols received.");

                SendFailureResponseToTerminal(TIPErrorCondition.UnavailableService);

                // Implicitly by sending failure response to terminal
                transportHandler.CloseConnection();
                return;
            }

            // Called only when the list has at least one entry, because of the check above.
            IntegrationProtocol chosenProtocol = ChooseProtocol(commonlySupportedProtocols);
            TerminalInformation terminalInformation = BuildTerminalInformation(request, chosenProtocol);
            // BuildTerminalInformation returns null only for a null request; the connection is
            // closed without any response.
            if (terminalInformation == null)
            {
                logger.Error("Failed to identify terminal. TerminalInformation is null");
                transportHandler.CloseConnection();
                return;
            }

            // A terminal the listener already accepted was counted on its first identification, so
            // counting it again would use up a second slot for the same terminal.
            if (IsTerminalAlreadyAccepted(terminalInformation))
            {
                logger.Warn("Terminal reconnect: {0}", terminalInformation.SerialNumber);
                // Notify here but do not inc counter
                NotifyTerminalIdentificationReceived(terminalIdentificationListener, terminalInformation);
            }
            else if (TerminalsConnected.IncreaseCountUnlessAtMaximum())
            {
                // The counter was raised only if it was below its maximum;
                // HandleTerminalRejectEvent lowers it again if the listener rejects.
                NotifyTerminalIdentificationReceived(terminalIdentificationListener, terminalInformation);
            }
            else
            {
                // All slots are taken, so the terminal gets a Refusal failure and the connection
                // is closed.
                SendFailureResponseToTerminal(TIPErrorCondition.Refusal);

                // Implicitly by sending failure response to terminal
                transportHandler.CloseConnection();
            }
        }

        /// <summary>
        /// Puts the preferred protocol first and then adds the other protocols, skipping invalid
        /// ones and duplicates. For example, preferred A with supported [B, A, invalid] yields [A,
        /// B]. ChooseProtocol applies its own fixed priority, so this order does not decide the
        /// outcome.
        /// </summary>
        private List<IntegrationProtocol> BuildTerminalSupportedProtocolsList(POIIdentificationRequest request)
        {
            List<IntegrationProtocol> protocols = new List<IntegrationProtocol>();

            // Add preferred protocol
            IntegrationProtocol preferredProtocol = ToIntegrationProtocol(request.Protocol);
            // Null here means conversion failed, including when request.Protocol is null: the
            // dereference inside the try throws and is caught.
            if (preferredProtocol != null)
            {
                protocols.Add(preferredProtocol);
            }

            // Add all additional protocols
            TIPProtocol[] supportedProtocols = request.SupportedProtocols;
            if (supportedProtocols != null)
            {
                foreach (TIPProtocol tipProtocol in supportedProtocols)
                {
                    // Convert
                    IntegrationProtocol protocol = ToIntegrationProtocol(tipProtocol);
                    if (protocol != null && !protocols.Contains(protocol))
                    {
                        protocols.Add(protocol);
                    }
                }
            }

            return protocols;
        }

        /// <summary>
        /// Any exception from the builder, or a null argument, is logged and turned into null, so
        /// one bad entry drops only that protocol.
        /// </summary>
        private IntegrationProtocol ToIntegrationProtocol(TIPProtocol protocol)
        {
            try
            {
                return new IntegrationProtocol.Builder().ProtocolName(protocol.Name).ProtocolVersion(protocol.Version).Build();
            }
            catch (Exception)
            {
                logger.Warn("Discarding invalid protocol: '{0} {1}'", protocol?.Name, protocol?.Version);
                return null;
            }
        }

        private List<IntegrationProtocol> BuildCommonlySupportedProtocolsList(List<IntegrationProtocol> terminalSupportedProtocols)
        {
            // Intersect relies on IntegrationProtocol equality. It keeps the terminal list's order
            // and removes duplicates.
            return terminalSupportedProtocols.Intersect(BuildGeneratedConfig.VIM_SUPPORTED_PROTOCOLS).ToList();
        }

        /// <summary>
        /// Uses a fixed priority: the nexo retailer protocol wins whenever present, otherwise the
        /// EPAS retailer protocol. If the list is non-empty but holds neither, the exception ends
        /// the event loop.
        /// </summary>
        private IntegrationProtocol ChooseProtocol(List<IntegrationProtocol> commonlySupportedProtocols)
        {
            // Preferred protocol.nexo_retailer OR at least all.epas could be reached.
            if (commonlySupportedProtocols.Contains(BuildGeneratedConfig.VF_NEXO_RETAILER_PROTOCOL))
            {
                return BuildGeneratedConfig.VF_NEXO_RETAILER_PROTOCOL;
            }
            else if (commonlySupportedProtocols.Contains(BuildGeneratedConfig.EPAS_RETAILER_PROTOCOL))
            {
                return BuildGeneratedConfig.EPAS_RETAILER_PROTOCOL;
            }

            // COVERED: Check is done earlier - commonlySupportedProtocols.Count == 0
            throw new InvalidOperationException("Error choosing protocol");
        }

        private TerminalInformation BuildTerminalInformation(POIIdentificationRequest request, IntegrationProtocol chosenProtocol)
        {
            if (request == null) { return null; }
    
            // The socket address comes from the live transport connection, so this must run while
            // the connection is still open.
            TransportConnectionInfo transportConnectionInfo = transportHandler.GetTransportConnectionInfo();

            TerminalInformation terminalInformation = new TerminalInformation.Builder()
            .SerialNumber(request.POITerminal.POISerialNumber)
            .TerminalId(request.POITerminal.POIID)
            .ProtocolName(chosenProtocol.ProtocolName)
            .ProtocolVersion(chosenProtocol.ProtocolVersion)
            .SubDevices(ToTerminalSubDevices(request.POITerminal.SubDevice))
            .TerminalConnection(new TcpTerminalConnection.Builder()
                .SocketAddress(transportConnectionInfo.SocketAddress)
                .ConnectionInitiationType(ConnectionInitiationType.TerminalInitiated)
                .ConnectionManagementType(ConnectionManagementType.ConnectionPersistent)
                .Build())
            .Build();

            return terminalInformation;
        }

        /// <summary>
        /// Never returns null: null or empty input gives an empty list, and invalid entries are
        /// logged and skipped. The list is sized for the case where every entry is valid.
        /// </summary>
        private static List<TerminalSubDevice> ToTerminalSubDevices(TIPSubDevice[] subDevices)
        {
            if (subDevices == null || subDevices.Length == 0)
            {
                return new List<TerminalSubDevice>();
            }

            var validSubDevices = new List<TerminalSubDevice>(subDevices.Length);
            foreach (var subDevice in subDevices)
            {
                if (IsValidSubDevice(subDevice))
                {
                    validSubDevices.Add(ToTerminalSubDevice(subDevice));
                }
                else
                {
                    logger.Warn("Invalid subDevice received in TIP request");
                }
            }

            return validSubDevices;
        }

        private static bool IsValidSubDevice(TIPSubDevice subDevice)
        {
            // Only the ID is checked, because any Type value can be mapped, with unknown ones
            // becoming Unknown.
            return subDevice != null && !string.IsNullOrWhiteSpace(subDevice.ID);
        }

        private static TerminalSubDevice ToTerminalSubDevice(TIPSubDevice subDevice)
        {
            return new TerminalSubDevice(ToTerminalSubDeviceType(subDevice.Type), subDevice.ID);
        }

        private static TerminalSubDeviceType ToTerminalSubDeviceType(TIPSubDeviceType type)
        {
            switch (type)
            {
                case TIPSubDeviceType.Logical: return TerminalSubDeviceType.Logical;
                case TIPSubDeviceType.Hardware: return TerminalSubDeviceType.Hardware;

                // Any type other than Logical or Hardware, including values the enum does not
                // name, becomes Unknown.
                default: return TerminalSubDeviceType.Unknown;
            }
        }

        private bool IsTerminalAlreadyAccepted(TerminalInformation terminalInformation)
        {
            return terminalIdentificationListener.IsTerminalAlreadyAccepted(terminalInformation);
        }

        /// <summary>
        /// The listener is called on the loop thread. It answers later through the
        /// TerminalAcceptHandler, whose accept or reject queues an event back onto this loop.
        /// </summary>
        private void NotifyTerminalIdentificationReceived(ITerminalIdentificationListener listener, TerminalInformation terminalInformation)
        {
            TerminalIdentificationEvent terminalIdentificationEvent = CreateTerminalIdentificationEvent(terminalInformation);
            listener.OnTerminalIdentificationReceived(terminalIdentificationEvent);
        }

        private TerminalIdentificationEvent CreateTerminalIdentificationEvent(TerminalInformation terminalInformation)
        {
            TerminalAcceptHandler terminalAcceptHandler = new TerminalAcceptHandler(terminalInformation, this);
            return new TerminalIdentificationEvent(terminalInformation, terminalAcceptHandler);
        }

        /// <summary>
        /// The order is: send the success response, hand the still-open transport to the listener,
        /// then queue Terminate. The connection is not closed, because the listener takes it over.
        /// </summary>
        private void HandleTerminalAcceptEvent(TIPHandlerEvent tipEvent)
        {
            TerminalInformation terminalInformation = tipEvent.TerminalInformation;
            SendAcceptResponseToTerminal(terminalInformation);

            NotifyTerminalIdentificationFinished(terminalIdentificationListener, terminalInformation);

            StopTIPHandlerThread();
        }

        private void SendAcceptResponseToTerminal(TerminalInformation terminalInformation)
        {
            POIIdentificationResponse identificationResponse = CreateAcceptResponse(terminalInformation);
            string response = TIPMessageEnvelopeConverter.ConvertTIPResponseToJson(identificationResponse);
            SendTIPMessage(response);
        }

        /// <summary>
        /// The chosen protocol echoed back is the one ChooseProtocol stored in TerminalInformation.
        /// </summary>
        private POIIdentificationResponse CreateAcceptResponse(TerminalInformation terminalInformation)
        {
            return new POIIdentificationResponse()
            {
                Response = new TIPResponse()
                {
                    Result = TIPResult.Success
                },
                ChosenProtocol = new TIPProtocol()
                {
                    Name = terminalInformation.ProtocolName,
                    Version = terminalInformation.ProtocolVersion
                }
            };
        }

        private void NotifyTerminalIdentificationFinished(ITerminalIdentificationListener listener, TerminalInformation terminalInformation)
        {
            if (terminalInformation == null)
            {
                logger.Error("Failed to notify terminal identification finished. TerminalInformation is null");
                return;
            }
            listener.OnTerminalIdentificationFinished(terminalInformation, transportHandler);
        }

        /// <summary>
        /// Releases the slot taken when the terminal was reported, sends Refusal and closes the
        /// connection. The loop keeps running until a ConnectionClosed or Terminate event arrives.
        /// </summary>
        private void HandleTerminalRejectEvent()
        {
            TerminalsConnected.DecreaseCount();

            SendFailureResponseToTerminal(TIPErrorCondition.Refusal);

            transportHandler.CloseConnection();
        }

        private void SendFailureResponseToTerminal(TIPErrorCondition errorCondition)
        {
            POIIdentificationResponse identificationResponse = CreateFailureResponse(errorCondition);
            string response = TIPMessageEnvelopeConverter.ConvertTIPResponseToJson(identificationResponse);
            SendTIPMessage(response);
        }

        /// <summary>
        /// A failure response carries only the result and error condition, with no ChosenProtocol.
        /// </summary>
        private POIIdentificationResponse CreateFailureResponse(TIPErrorCondition errorCondition)
        {
            return new POIIdentificationResponse()
            {
                Response = new TIPResponse()
                {
                    Result = TIPResult.Failure,
                    ErrorCondition = errorCondition
                }
            };
        }

        /// <summary>
        /// Terminate is only queued, so UnInitialise runs before the loop actually exits.
        /// </summary>
        private void HandleSendFailedEvent()
        {
            logger.Info("Send failed during terminal identification process");
            transportHandler.CloseConnection();
            StopTIPHandlerThread();

            transportHandler.UnInitialise();
        }

        /// <summary>
        /// The counter is left unchanged, because a close on its own carries no accept or reject
        /// decision.
        /// </summary>
        private void HandleConnectionClosedEvent()
        {
            logger.Info("Connection closed during terminal identification process");
            StopTIPHandlerThread();
        }

        /// <summary>
        /// Safe to call from any thread because it only queues. The loop stops after handling every
        /// event queued before the Terminate.
        /// </summary>
        public void StopTIPHandlerThread()
        {
            TIPHandlerEvent evnt = CreateTerminateEvent();
            NotifyEvent(evnt);
        }

        private TIPHandlerEvent CreateTerminateEvent()
        {
            return new TIPHandlerEvent(TIPHandlerEventType.Terminate, null, null);
        }

        private void SendTIPMessage(string message)
        {
            logger.Debug("Sending TIP response: {0}", message);

            // The same UTF-8 encoding is used to decode received data in CreateReceiveEvent.
            byte[] bytes = BytesUtil.ConvertStringToUTF8Bytes(message);
            transportHandler.SendData(new TransportData(bytes));
        }
    }
}
