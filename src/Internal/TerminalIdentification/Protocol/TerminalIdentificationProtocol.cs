/*
 * Runs terminal identification on one connection. It decodes a UTF-8 JSON request and picks an
 * integration protocol that both sides support. It then builds TerminalInformation and hands it to
 * a listener, together with itself as the ITerminalAcceptor. The listener then decides: Accept
 * sends the success response, reports the finished identification with the transport and ends the
 * process, while Reject sends a refusal and closes the connection. Failed checks close the
 * connection, some after sending a failure response. The number of connected terminals lives in
 * the shared TerminalsConnected counter, raised when a not yet accepted terminal is identified and
 * lowered on Reject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Api.TerminalInformation.TerminalConnection;
using Ixdara.Vim.Internal.Global;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol
{
    internal class TerminalIdentificationProtocol : ITerminalAcceptor
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(TerminalIdentificationProtocol).ToString());

        private readonly IProcessTerminator processTerminator;
        private readonly ITransportHandler transportHandler;
        private readonly ITerminalIdentificationListener terminalIdentificationListener;
        /// <summary>
        /// Set by HandleReceivedRequest and read later by Accept and Reject, so those two need a
        /// request that got as far as building it.
        /// </summary>
        private TerminalInformation terminalInformation;

        internal TerminalIdentificationProtocol(IProcessTerminator processTerminator, ITransportHandler transportHandler, ITerminalIdentificationListener terminalIdentificationListener)
        {
            this.processTerminator = processTerminator;
            this.transportHandler = transportHandler;
            this.terminalIdentificationListener = terminalIdentificationListener;
        }

        /// <summary>
        /// Entry point for each received message. The checks run in a fixed order, and the first
        /// that fails stops processing.
        /// </summary>
        internal void HandleTerminalIdentificationMessage(TransportData data)
        {
            var messageJson = BytesUtil.ConvertUTF8BytesToString(data.Bytes);
            var tipMessageEnvelope = Json.TIPMessageEnvelopeConverter.ConvertJsonToTIPEnvelope(messageJson);

            // A null or invalid envelope gets a MessageFormat failure response, and then the
            // connection is closed.
            if (!IsValidTIPMessage(tipMessageEnvelope))
            {
                logger.Error("Invalid TIP message received. Message: {0}", messageJson);
                SendFailureResponseToTerminal(TIPErrorCondition.MessageFormat);
                transportHandler.CloseConnection();
                return;
            }

            // A valid message that is not a request gets no answer; the connection is simply
            // closed.
            if (!tipMessageEnvelope.IsRequest())
            {
                logger.Error("Unexpected TIP message received. Message: {0}", messageJson);
                transportHandler.CloseConnection();
                return;
            }

            // This check comes after the format checks, so a malformed message still triggers an
            // attempted failure response, while a well-formed request on a closed connection is
            // dropped with no reply.
            if (!transportHandler.IsConnected())
            {
                logger.Warn("Connection already closed. Discarding received TIP request.");
                return;
            }

            var request = tipMessageEnvelope.POIIdentificationRequest;
            HandleReceivedRequest(request);
        }

        private bool IsValidTIPMessage(Json.TIPMessageEnvelope tipMessageEnvelope)
        {
            // A null envelope counts as invalid through the null-conditional call and the false
            // default.
            return tipMessageEnvelope?.IsValid() ?? false;
        }

        private void HandleReceivedRequest(POIIdentificationRequest request)
        {
            // Example: request Protocol A with SupportedProtocols [B, A, malformed] gives [A, B].
            // If only B is also in VIM_SUPPORTED_PROTOCOLS, the common list is [B].
            var terminalSupportedProtocols = BuildTerminalSupportedProtocolsList(request);
            var commonlySupportedProtocols = BuildCommonlySupportedProtocolsList(terminalSupportedProtocols);

            if (commonlySupportedProtocols.Count == 0)
            {
                logger.Error("TIP request with no supported protocols received.");
                SendFailureResponseToTerminal(TIPErrorCondition.UnavailableService);
                transportHandler.CloseConnection();
                return;
            }

            // The choice prefers the NEXO retailer protocol over the EPAS one, whatever order the
            // terminal listed them in.
            var chosenProtocol = ChooseProtocol(commonlySupportedProtocols);
            terminalInformation = BuildTerminalInformation(request, chosenProtocol);

            if (terminalInformation == null)
            {
                logger.Error("Failed to identify terminal. TerminalInformation is null");
                transportHandler.CloseConnection();
                return;
            }

            // A terminal the listener has already accepted is reported again without changing the
            // connected-terminal count.
            if (IsTerminalAlreadyAccepted(terminalInformation))
            {
                logger.Warn("Terminal reconnect: {0}", terminalInformation.SerialNumber);
                NotifyTerminalIdentificationReceived(terminalIdentificationListener, terminalInformation);
                return;
            }

            // The counter is raised only while it is below its maximum. Otherwise the terminal
            // gets a Refusal response and the connection closes.
            if (TerminalsConnected.IncreaseCountUnlessAtMaximum())
            {
                NotifyTerminalIdentificationReceived(terminalIdentificationListener, terminalInformation);
                return;
            }

            SendFailureResponseToTerminal(TIPErrorCondition.Refusal);
            transportHandler.CloseConnection();
        }

        private List<IntegrationProtocol> BuildTerminalSupportedProtocolsList(POIIdentificationRequest request)
        {
            var liProtocols = new List<IntegrationProtocol>();

            // The terminal's stated Protocol is added first, so it leads the list and therefore
            // the intersection order.
            var chosenProtocol = ToIntegrationProtocol(request.Protocol);
            if (chosenProtocol != null)
            {
                liProtocols.Add(chosenProtocol);
            }

            var liSupportedProtocols = request.SupportedProtocols;
            if (liSupportedProtocols != null)
            {
                foreach (var protocol in liSupportedProtocols)
                {
                    var liProtocol = ToIntegrationProtocol(protocol);
                    // Entries that fail to convert come back null and are skipped. Contains relies
                    // on IntegrationProtocol equality to drop duplicates.
                    if (liProtocol != null && !liProtocols.Contains(liProtocol))
                    {
                        liProtocols.Add(liProtocol);
                    }
                }
            }

            return liProtocols;
        }

        private IntegrationProtocol ToIntegrationProtocol(TIPProtocol protocol)
        {
            try
            {
                // Any exception from reading the protocol or from the builder, including a null
                // protocol, becomes a null result, so one bad entry does not stop identification.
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
            // LINQ Intersect keeps the terminal list's order, returns each protocol once and
            // compares with IntegrationProtocol's equality.
            return terminalSupportedProtocols.Intersect(BuildGeneratedConfig.VIM_SUPPORTED_PROTOCOLS).ToList();
        }

        private IntegrationProtocol ChooseProtocol(List<IntegrationProtocol> commonlySupportedProtocols)
        {
            if (commonlySupportedProtocols.Contains(BuildGeneratedConfig.VF_NEXO_RETAILER_PROTOCOL))
            {
                return BuildGeneratedConfig.VF_NEXO_RETAILER_PROTOCOL;
            }
            if (commonlySupportedProtocols.Contains(BuildGeneratedConfig.EPAS_RETAILER_PROTOCOL))
            {
                return BuildGeneratedConfig.EPAS_RETAILER_PROTOCOL;
            }

            // Reached only when the common list holds neither of the two preferred protocols.
            throw new InvalidOperationException("Error choosing protocol");
        }

        private TerminalInformation BuildTerminalInformation(POIIdentificationRequest request, IntegrationProtocol chosenProtocol)
        {
            if (request == null)
            {
                return null;
            }

            // The address of the current transport connection is recorded as a terminal-initiated,
            // persistent TCP connection.
            var socketAddress = transportHandler.GetTransportConnectionInfo().SocketAddress;

            return
                new TerminalInformation.Builder()
                    .SerialNumber(request.POITerminal.POISerialNumber)
                    .TerminalId(request.POITerminal.POIID)
                    .ProtocolName(chosenProtocol.ProtocolName)
                    .ProtocolVersion(chosenProtocol.ProtocolVersion)
                    .SubDevices(ToTerminalSubDevices(request.POITerminal.SubDevice))
                    .TerminalConnection(
                        new TcpTerminalConnection.Builder()
                            .SocketAddress(socketAddress)
                            .ConnectionInitiationType(ConnectionInitiationType.TerminalInitiated)
                            .ConnectionManagementType(ConnectionManagementType.ConnectionPersistent)
                            .Build())
                    .Build();
        }

        private bool IsTerminalAlreadyAccepted(TerminalInformation terminalInformation)
        {
            return terminalIdentificationListener.IsTerminalAlreadyAccepted(terminalInformation);
        }
        
        private void NotifyTerminalIdentificationReceived(ITerminalIdentificationListener listener, TerminalInformation terminalInformation)
        {
            // The event carries this instance as the acceptor, which is how the listener later
            // reaches Accept or Reject.
            var terminalIdentificationEvent = CreateTerminalIdentificationEvent(terminalInformation);
            listener.OnTerminalIdentificationReceived(terminalIdentificationEvent);
        }

        private TerminalIdentificationEvent CreateTerminalIdentificationEvent(TerminalInformation terminalInformation)
        {
            return new TerminalIdentificationEvent(terminalInformation, this);
        }

        internal void HandleConnectionClosed()
        {
            logger.Info("Connection closed during terminal identification process");
            // A closed connection ends the whole identification process.
            TerminateTerminalIdentificationProcess();
        }

        internal void StartListeningForRequest()
        {
            transportHandler.OpenConnection();
        }

        public void Accept()
        {
            // The steps run in order: send the success response, give the listener the
            // TerminalInformation and transport handler, then terminate the process.
            logger.Info("Terminal accepted: {0}", terminalInformation.SerialNumber);
            SendAcceptResponseToTerminal(terminalInformation);
            NotifyTerminalIdentificationFinished(terminalIdentificationListener, terminalInformation);
            TerminateTerminalIdentificationProcess();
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

        private void TerminateTerminalIdentificationProcess()
        {
            logger.Debug("Terminating terminal identification process");
            processTerminator.Terminate();
        }

        public void Reject()
        {
            logger.Info("Terminal rejected: {0}", terminalInformation.SerialNumber);
            // Lowers the counter raised in HandleReceivedRequest, then refuses the terminal and
            // closes the connection.
            TerminalsConnected.DecreaseCount();
            SendFailureResponseToTerminal(TIPErrorCondition.Refusal);
            transportHandler.CloseConnection();
        }

        private static List<TerminalSubDevice> ToTerminalSubDevices(TIPSubDevice[] subDevices)
        {
            // A null or empty array yields an empty list.
            if (subDevices == null || subDevices.Length == 0)
            {
                return new List<TerminalSubDevice>();
            }

            var liSubDevices = new List<TerminalSubDevice>(subDevices.Length);

            foreach (var subDevice in subDevices)
            {
                // Null entries and entries with a blank ID are skipped with a warning; the
                // remaining entries keep their order.
                if (IsValidSubDevice(subDevice))
                {
                    liSubDevices.Add(ToTerminalSubDevice(subDevice));
                }
                else
                {
                    logger.Warn("Invalid subDevice received in TIP request");
                }
            }

            return liSubDevices;
        }

        private static bool IsValidSubDevice(TIPSubDevice subDevice)
        {
            return subDevice != null && !string.IsNullOrWhiteSpace(subDevice.ID);
        }

        private static TerminalSubDevice ToTerminalSubDevice(TIPSubDevice subDevice)
        {
            return new TerminalSubDevice(ToTerminalSubDeviceType(subDevice.Type), subDevice.ID);
        }

        private static TerminalSubDeviceType ToTerminalSubDeviceType(TIPSubDeviceType type)
        {
            // Any other type value maps to Unknown.
            switch (type)
            {
                case TIPSubDeviceType.Logical:
                    return TerminalSubDeviceType.Logical;
                case TIPSubDeviceType.Hardware:
                    return TerminalSubDeviceType.Hardware;
                default:
                    return TerminalSubDeviceType.Unknown;
            }
        }

        private void SendAcceptResponseToTerminal(TerminalInformation terminalInformation)
        {
            logger.Debug("Sending TIP accept response to terminal");
            var json = Json.TIPMessageEnvelopeConverter.ConvertTIPResponseToJson(CreateAcceptResponse(terminalInformation));
            SendTIPMessage(json);
        }

        private void SendFailureResponseToTerminal(TIPErrorCondition errorCondition)
        {
            logger.Debug("Sending TIP failure response to terminal: {0}", errorCondition);
            var json = Json.TIPMessageEnvelopeConverter.ConvertTIPResponseToJson(CreateFailureResponse(errorCondition));
            SendTIPMessage(json);
        }

        private POIIdentificationResponse CreateAcceptResponse(TerminalInformation terminalInformation)
        {
            // The accept response echoes the chosen protocol's name and version back to the
            // terminal.
            return new POIIdentificationResponse
            {
                Response = new TIPResponse
                {
                    Result = TIPResult.Success
                },
                ChosenProtocol = new TIPProtocol
                {
                    Name = terminalInformation.ProtocolName,
                    Version = terminalInformation.ProtocolVersion
                }
            };
        }

        private POIIdentificationResponse CreateFailureResponse(TIPErrorCondition errorCondition)
        {
            // A failure response carries only the error condition and no chosen protocol.
            return new POIIdentificationResponse
            {
                Response = new TIPResponse
                {
                    Result = TIPResult.Failure,
                    ErrorCondition = errorCondition
                }
            };
        }

        private void SendTIPMessage(string message)
        {
            logger.Debug("TIP message: {0}", message);
            // Every TIP response goes out as UTF-8 JSON bytes over the same transport the request
            // came in on.
            var bytes = BytesUtil.ConvertStringToUTF8Bytes(message);
            transportHandler.SendData(new TransportData(bytes));
        }

    }
}
