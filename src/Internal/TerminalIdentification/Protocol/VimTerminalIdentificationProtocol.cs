/*
 * Runs the identification exchange for one terminal connection. Received bytes are decoded as
 * UTF-8 into a TIP envelope, and a request is checked for a supported protocol and a serial
 * number. It is then matched against already connected terminals and the global cap, and is either
 * rejected or stored, after which a connection event naming this object as acceptor goes to the
 * listener. The listener answers with Accept or Reject, which reply and end identification; Accept
 * also moves the connection to new EPAS handlers and raises a ready event. The stored terminal
 * information is the state these steps share.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol;
using Ixdara.Vim.Internal.Protocol.Epas;
using Ixdara.Vim.Internal.Util;
using Ixdara.Vim.Internal.ConnectionServer;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.Transport.Epas;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects;
using NLog;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol
{
    /// <summary>
    /// Acts as the acceptor handed to the connection listener, so Accept and Reject are how the
    /// listener answers a terminal.
    /// </summary>
    internal class VimTerminalIdentificationProtocol : IVimTerminalAcceptor
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(VimTerminalIdentificationProtocol).ToString());

        private readonly IVimProcessTerminator processTerminator;
        private readonly IVimTransportHandler transportHandler;
        private readonly IVimConnectionListener terminalConnectionListener;

        /// <summary>
        /// Null until a valid request has been stored; Accept, Reject and the ready-event builders
        /// read it without a null check, so they rely on a prior successful save.
        /// </summary>
        private TerminalInformation terminalInformation = null;

        internal VimTerminalIdentificationProtocol(IVimProcessTerminator processTerminator, IVimTransportHandler transportHandler, IVimConnectionListener terminalConnectionListener)
        {
            this.processTerminator = processTerminator;
            this.transportHandler = transportHandler;
            this.terminalConnectionListener = terminalConnectionListener;
        }

        /// <summary>
        /// Called for each received message; envelopes that fail to parse or validate are logged
        /// and dropped without a reply.
        /// </summary>
        internal void HandleTerminalIdentificationMessage(VimTransportData data)
        {
            string load = BytesUtil.ConvertUTF8BytesToString(data.Bytes);
            TIPMessageEnvelope envelope = ConvertToTIPEnvelope(load);
            if (!ShouldHandleMessage(envelope, load))
            {
                return;
            }

            if (envelope.IsRequest())
            {
                HandleReceivedRequest(envelope.POIIdentificationRequest);
                return;
            }
            
            // A valid envelope that is not a request gets no response and does not end the
            // process.
            logger.Error("Unexpected TIP message received from terminal. Message:{0}", load);
        }

        private bool ShouldHandleMessage(TIPMessageEnvelope tipMessageEnvelope, string message)
        {
            if (!IsTIPEnvelopeValid(tipMessageEnvelope))
            {
                logger.Error("Invalid TIP message received from terminal. Message:{0}", message);
                return false;
            }

            return true;
        }

        private bool IsTIPEnvelopeValid(TIPMessageEnvelope tipMessageEnvelope)
        {
            return tipMessageEnvelope != null && tipMessageEnvelope.IsValid();
        }

        /// <summary>
        /// Decision order matters: invalid requests are refused before any lookup, known terminals
        /// are let back in even at the cap, and only new terminals are rejected for it.
        /// </summary>
        private void HandleReceivedRequest(POIIdentificationRequest request)
        {
            if (!IsRequestValid(request))
            {
                logger.Error("Invalid TIP request received from terminal");
                // Replies with an unavailable service response and ends identification without
                // closing the connection here.
                SendUnavailableServiceResponseToTerminal();
                TerminateTerminalIdentificationProcess();
                return;
            }

            if (IsTerminalAlreadyConnected(request))
            {
                // Frees a slot for the reconnecting terminal so that Accept's increment is not
                // refused: with a cap of 1 and a count of 1, the count drops to 0 here and returns
                // to 1 on Accept.
                if (HasAlreadyMaxConnections())
                {
                    VimTerminalConnected.DecreaseCount();
                }

                SaveAndNotifyTerminalConnectionEvent(request);
                return;
            }

            // A new terminal at the cap is rejected, identification ends and the connection is
            // closed, all without consulting the listener.
            if (HasAlreadyMaxConnections())
            {
                logger.Warn("Maximum number of connected terminal already reached");
                SendRejectResponseToTerminal();
                TerminateTerminalIdentificationProcess();
                transportHandler.CloseConnection();
                return;
            }

            SaveAndNotifyTerminalConnectionEvent(request);
        }

        /// <summary>
        /// Builds terminal information from the request only to ask the listener whether it already
        /// knows that terminal; the stored field is not touched here.
        /// </summary>
        private bool IsTerminalAlreadyConnected(POIIdentificationRequest request)
        {
            TerminalInformation terminalInformation = BuildTerminalInformation(request);
            bool isAlreadyConnected = terminalConnectionListener.IsTerminalAlreadyConnected(terminalInformation);
            if (isAlreadyConnected)
            {
                logger.Warn("Terminal already connected: {0}. Reconnecting...", terminalInformation.SerialNumber);
            }
            return isAlreadyConnected;
        }

        /// <summary>
        /// Only logs; the handler ends its event loop after this call.
        /// </summary>
        internal void HandleConnectionClosed()
        {
            logger.Warn("Connection closed during terminal identification process");
        }

        /// <summary>
        /// Opens the transport, after which received data reaches the owning handler as events.
        /// </summary>
        internal void StartListeningForRequest()
        {
            transportHandler.OpenConnection();
        }

        /// <summary>
        /// Order matters here. The slot is counted first, then the accept response goes out over
        /// the current transport, and only afterwards is that transport passed to the new handlers
        /// while building the ready event. Terminating last queues the end of identification.
        /// </summary>
        public void Accept()
        {
            logger.Info("Terminal accepted: {0}", terminalInformation.SerialNumber);

            IncreaseTerminalConnectedCount();
            
            SendAcceptResponseToTerminal();
            NotifyTerminalReadyEvent();
            TerminateTerminalIdentificationProcess();
        }

        /// <summary>
        /// Replies and ends identification but neither closes the connection nor changes the count.
        /// </summary>
        public void Reject()
        {
            logger.Info("Terminal rejected: {0}", terminalInformation.SerialNumber);

            SendRejectResponseToTerminal();
            TerminateTerminalIdentificationProcess();
        }

        private bool IsRequestValid(POIIdentificationRequest request)
        {
            return HasSupportedProtocol(request) && HasTerminalSerialNumber(request);
        }

        private bool HasAlreadyMaxConnections()
        {
            return VimTerminalConnected.HasAlreadyMaxTerminalConnected();
        }

        private void IncreaseTerminalConnectedCount()
        {
            VimTerminalConnected.IncreaseCount();
        }

        /// <summary>
        /// Notifies only when information could be built, which fails only for a null request.
        /// </summary>
        private void SaveAndNotifyTerminalConnectionEvent(POIIdentificationRequest request)
        {
            if (SaveTerminalInformation(request))
            {
                NotifyTerminalConnectionEvent();
            }
        }

        private bool HasSupportedProtocol(POIIdentificationRequest request)
        {
            if (request.Protocol == null)
            {
                return false;
            }

            string protocolName = request.Protocol.Name;
            string protocolVersion = request.Protocol.Version;
            VimProtocolVersion protocol = VimProtocolVersionParser.GetProtocol(protocolName, protocolVersion);
            // Any name and version pair the parser does not recognise counts as unsupported.
            return protocol != VimProtocolVersion.Unknown;
        }

        private bool HasTerminalSerialNumber(POIIdentificationRequest request)
        {
            // A serial number that is empty or only whitespace counts as missing.
            return request.POITerminal != null && !string.IsNullOrWhiteSpace(request.POITerminal.POISerialNumber);
        }

        private void TerminateTerminalIdentificationProcess()
        {
            logger.Debug("Terminating terminal identification process");
            // For the owning handler this queues an event that ends its loop after the current
            // event.
            processTerminator.Terminate();
        }

        private bool SaveTerminalInformation(POIIdentificationRequest request)
        {
            terminalInformation = BuildTerminalInformation(request);
            return terminalInformation != null;
        }

        private void NotifyTerminalConnectionEvent()
        {
            VimTerminalConnectionEvent terminalConnectionEvent = CreateTerminalConnectionEvent();

            var terminalInformation = terminalConnectionEvent.TerminalInformation;
            logger.Info("Terminal connected: {0}", terminalInformation);

            // The listener runs on its own thread, so the identification event loop is not blocked
            // while it decides whether to accept.
            new Thread(() =>
            {
                terminalConnectionListener.OnTerminalConnectionEventHandler(terminalConnectionEvent);
            }).Start();
        }

        private void NotifyTerminalReadyEvent()
        {
            VimTerminalReady terminalReadyEvent = CreateTerminalReadyEvent();

            var terminalInformation = terminalReadyEvent.TerminalInformation;
            logger.Info("Terminal ready: {0}", terminalInformation.SerialNumber);

            // Delivered on a separate thread, like the connection event.
            new Thread(() =>
            {
                terminalConnectionListener.OnTerminalReadyEventHandler(terminalReadyEvent);
            }).Start();
        }

        /// <summary>
        /// The same protocol handler goes into both the terminal and the event.
        /// </summary>
        private VimTerminalReady CreateTerminalReadyEvent()
        {
            IVimProtocolHandler protocolHandler = CreateProtocolHandler();
            return new VimTerminalReady(CreateNewTerminal(protocolHandler), protocolHandler);
        }

        private Api.Terminal CreateNewTerminal(IVimProtocolHandler protocolHandler)
        {
            // Built from the stored information, so this only works after a request has been
            // saved.
            return new Api.Terminal(terminalInformation, protocolHandler);
        }

        private IVimProtocolHandler CreateProtocolHandler()
        {
            IVimTransportHandler transportHandler = CreateTransportHandler();
            return CreateProtocolHandler(transportHandler, terminalInformation);
        }

        private IVimTransportHandler CreateTransportHandler()
        {
            return CreateEpasTransportHandler();
        }

        /// <summary>
        /// Passes the current transport handler to the new EPAS handler through Handover before the
        /// protocol handler uses it.
        /// </summary>
        private IVimTransportHandler CreateEpasTransportHandler()
        {
            VimEpasTransportHandler transportHandler = new VimEpasTransportHandler();
            transportHandler.Handover(this.transportHandler);

            return transportHandler;
        }

        private IVimProtocolHandler CreateProtocolHandler(IVimTransportHandler transportHandler, TerminalInformation terminalInformation)
        {
            return CreateEpasProtocolHandler(transportHandler, terminalInformation);
        }

        /// <summary>
        /// Wiring order: the protocol handler becomes the transport's listener, then gets the
        /// transport and the terminal information, and is initialised only once all three are set.
        /// </summary>
        private IVimProtocolHandler CreateEpasProtocolHandler(IVimTransportHandler transportHandler, TerminalInformation terminalInformation)
        {
            VimEpasProtocolHandler protocolHandler = new VimEpasProtocolHandler();

            transportHandler.SetTransportConnectionListener(protocolHandler);
            protocolHandler.SetTransportHandler(transportHandler);
            protocolHandler.SetTerminalInformation(terminalInformation);
            protocolHandler.Initialise();

            return protocolHandler;
        }

        private VimTerminalConnectionEvent CreateTerminalConnectionEvent()
        {
            return new VimTerminalConnectionEvent(terminalInformation, this);
        }

        /// <summary>
        /// Reads POITerminal and Protocol without null checks; callers reach this only after
        /// IsRequestValid has confirmed both. The connection is recorded as a persistent,
        /// terminal-initiated TCP connection at the transport's socket address.
        /// </summary>
        private TerminalInformation BuildTerminalInformation(POIIdentificationRequest request)
        {
            if (request == null)
            {
                return null;
            }

            VimTransportConnectionInfo connectionInfo = transportHandler.GetTransportConnectionInfo();
            return new TerminalInformation.Builder()
                .SerialNumber(request.POITerminal.POISerialNumber)
                .ProtocolName(request.Protocol.Name)
                .ProtocolVersion(request.Protocol.Version)
                .SubDevices(ToTerminalSubDevices(request.POITerminal.SubDevice))
                .TerminalConnection(
                    new TerminalConnection.TcpTerminalConnection.Builder()
                    .SocketAddress(connectionInfo.SocketAddress)
                    .ConnectionInitiationType(ConnectionInitiationType.TerminalInitiated)
                    .ConnectionManagementType(TerminalConnection.ConnectionManagementType.ConnectionPersistent)
                    .Build())
                .Build();
        }

        /// <summary>
        /// Null or empty arrays give an empty list and null entries are skipped, so two devices and
        /// one null entry give a list of two.
        /// </summary>
        private List<TerminalSubDevice> ToTerminalSubDevices(SubDevice[] subDevices)
        {
            if (subDevices == null || subDevices.Length == 0)
            {
                return new List<TerminalSubDevice>();
            }

            List<TerminalSubDevice> terminalSubDevices = new List<TerminalSubDevice>(subDevices.Length);
            foreach (SubDevice subDevice in subDevices)
            {
                if (subDevice != null)
                {
                    terminalSubDevices.Add(BuildTerminalSubDevice(subDevice));
                }
            }

            return terminalSubDevices;
        }

        private TerminalSubDevice BuildTerminalSubDevice(SubDevice subDevice)
        {
            return new TerminalSubDevice(BuildType(subDevice.Type), subDevice.ID);
        }

        /// <summary>
        /// Any transport value other than Hardware or Logical maps to Unknown.
        /// </summary>
        private TerminalSubDeviceType BuildType(Json.TransportObjects.Type type)
        {
            switch (type)
            {
                case Json.TransportObjects.Type.Hardware:
                    return TerminalSubDeviceType.Hardware;
                case Json.TransportObjects.Type.Logical:
                    return TerminalSubDeviceType.Logical;
                default:
                    return TerminalSubDeviceType.Unknown;
            }
        }

        private VimProtocolVersion GetProtocolByTerminalInformation()
        {
            return VimProtocolVersionParser.GetProtocol(terminalInformation.ProtocolName, terminalInformation.ProtocolVersion);
        }

        private TIPMessageEnvelope ConvertToTIPEnvelope(string message)
        {
            return new TIPMessageEnvelopeConverter().ToEnvelope(message);
        }

        private void SendUnavailableServiceResponseToTerminal()
        {
            logger.Debug("Sending TIP unavailable service response to terminal");

            TIPMessageEnvelope responseData = CreateUnavailableServiceResponse();

            SendTIPMessage(responseData);
        }

        private void SendAcceptResponseToTerminal()
        {
            logger.Debug("Sending TIP accept response to terminal");

            TIPMessageEnvelope responseData = CreateAcceptResponse();

            SendTIPMessage(responseData);
        }

        private void SendRejectResponseToTerminal()
        {
            logger.Debug("Sending TIP reject response to terminal");

            TIPMessageEnvelope responseData = CreateRejectResponse();

            SendTIPMessage(responseData);
        }

        /// <summary>
        /// Serialises the envelope to text and then to UTF-8 bytes; any framing is left to the
        /// transport handler.
        /// </summary>
        private void SendTIPMessage(TIPMessageEnvelope messageEnvelope)
        {
            VimTransportData data = CreateTransportData(messageEnvelope);
            transportHandler.SendData(data);
        }

        private VimTransportData CreateTransportData(TIPMessageEnvelope envelope)
        {
            string contentString = new TIPMessageEnvelopeConverter().ToText(envelope);
            logger.Debug("TIP message: {0}", contentString);
            return new VimTransportData(BytesUtil.ConvertStringToUTF8Bytes(contentString));
        }

        private TIPMessageEnvelope CreateRejectResponse()
        {
            return TIPMessageEnvelope.CreateRejectResponse();
        }

        private TIPMessageEnvelope CreateUnavailableServiceResponse()
        {
            return TIPMessageEnvelope.CreateUnavailableServiceResponse();
        }

        private TIPMessageEnvelope CreateAcceptResponse()
        {
            return TIPMessageEnvelope.CreateAcceptResponse();
        }
    }

    /// <summary>
    /// Pairs the ready terminal with the protocol handler it was built on; TerminalInformation is
    /// read through the terminal.
    /// </summary>
    internal class VimTerminalReady
    {
        private readonly Api.Terminal terminal;
        private readonly IVimProtocolHandler protocolHandler;

        public Api.Terminal Terminal => terminal;
        public TerminalInformation TerminalInformation => terminal.TerminalInformation;
        public IVimProtocolHandler ProtocolHandler => protocolHandler;

        internal VimTerminalReady(Api.Terminal terminal, IVimProtocolHandler protocolHandler)
        {
            this.terminal = terminal;
            this.protocolHandler = protocolHandler;
        }
    }
}
