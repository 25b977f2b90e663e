/*
 * Manages a set of terminals keyed by serial number, each stored with the protocol handler that
 * talks to it, and sends their lifecycle events to registered listeners. Terminals arrive in one
 * of two ways. In EcrConnectMode the caller uses CreateTerminal, which validates on the caller's
 * thread and then builds the transport, protocol handler and terminal on a new thread. In other
 * modes Initialise starts a connection server; its OnConnect callback starts identification, and
 * the identification callbacks either reuse an existing map entry or build a new one. Initialise
 * needs at least one IVimListener and must come before CreateTerminal; UnInitialise empties the
 * map and resets the terminal count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using NLog;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.Configuration;
using Ixdara.Vim.Api.Events;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Api.TerminalInformation.TerminalConnection;
using Ixdara.Vim.Internal.ConnectionServer;
using Ixdara.Vim.Internal.Global;
using Ixdara.Vim.Internal.Protocol;
using Ixdara.Vim.Internal.Protocol.Epas;
using Ixdara.Vim.Internal.Protocol.Gpa;
using Ixdara.Vim.Internal.Protocol.Nexo;
using Ixdara.Vim.Internal.SystemInformationCollector;
using Ixdara.Vim.Internal.TerminalIdentification;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.Transport.Epas;
using Ixdara.Vim.Internal.Transport.TerminalIdentification;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal
{
	/// <summary>
	/// Implements IVim for the application, IServerListener for connection-server callbacks and
	/// ITerminalIdentificationListener for identification callbacks; all three paths share
	/// terminalMap, terminalCounter and vimListeners.
	/// </summary>
	internal class VimImpl : IVim, IServerListener, ITerminalIdentificationListener
	{
		private static readonly Logger logger = LogManager.GetLogger ("" + typeof(VimImpl));

		private readonly VimConfig vimConfig;
		/// <summary>
		/// Limits connected terminals: incremented in CreateTerminal and on a new identification,
		/// decreased only in OnTerminalRejected, and reset to zero in UnInitialise.
		/// </summary>
		private readonly TerminalCounter terminalCounter;
		/// <summary>
		/// Collected once here and passed unchanged to every protocol handler built later.
		/// </summary>
		private readonly SystemInformation systemInformation;

		private ITerminalConnectListener terminalConnectListener;
		/// <summary>
		/// Stays null in EcrConnectMode, because StartConnectionServerIfEnabled returns early
		/// there; StopConnectionServerIfEnabled relies on that null.
		/// </summary>
		private ConnectionServer.ConnectionServer connectionServer;

		private readonly List<IVimListener> vimListeners = new List<IVimListener> ();
		/// <summary>
		/// Keyed by TerminalInformation.SerialNumber, so a serial number has at most one entry;
		/// reconnects find their old entry through this key.
		/// </summary>
		private readonly Dictionary<string, TerminalProtocol> terminalMap = new Dictionary<string, TerminalProtocol> ();
		
		/// <summary>
		/// Starts as UNINITIALISED, the first enum member and so the default value of the field.
		/// </summary>
		private VimImplState state;

		private enum VimImplState
		{
			UNINITIALISED,
			INITIALISED
		}

		public VimImpl (VimConfig config)
		{
			this.terminalCounter = new TerminalCounter (config.MaxNumberOfConnectedTerminals);
			this.systemInformation = SystemInformationCollector.SystemInformationCollector.GetSystemInformation ();
			this.vimConfig = config;

			// These defaults are assigned on the VimGlobal type rather than on this instance, so
			// anything reading VimGlobal sees the values from the most recently constructed
			// VimImpl.
			VimGlobal.DefaultEcrLanguage = vimConfig.DefaultEcrLanguage;
			VimGlobal.DefaultCurrency = vimConfig.DefaultCurrency;
			VimGlobal.DefaultTransactionId = vimConfig.DefaultTransactionId;
		}

		public void SetTerminalConnectListener (ITerminalConnectListener listener)
		{
			// Only one connect listener is held; setting a new one replaces the old. While it is
			// null, new terminals are accepted without asking the application.
			this.terminalConnectListener = listener;
		}

		public void RemoveTerminalConnectListener ()
		{
			this.terminalConnectListener = null;
		}

		public void AddVimListener (IVimListener listener)
		{
			// A null listener or one already in the list is ignored without error.
			if (listener != null && !this.vimListeners.Contains (listener)) {
				this.vimListeners.Add (listener);
			}
		}

		/// <summary>
		/// When not initialised, any listener can be removed, even the last one. When initialised
		/// with one listener, the call throws even if the argument is not registered, although
		/// List.Remove would otherwise have done nothing.
		/// </summary>
		public void RemoveVimListener (IVimListener listener)
		{
			// An initialised instance keeps at least one listener, so the last one is not removed.
			if (state == VimImplState.INITIALISED && vimListeners.Count <= 1) {
				var logMsg = "Failed to remove VimListener: " + "At least one IVimListener must be registered";
				logger.Warn (logMsg);
				throw new InvalidOperationException (logMsg);
			}

			this.vimListeners.Remove (listener);
		}

		/// <summary>
		/// The listener check runs before the state check, so a second call with no listeners
		/// reports the missing listener. State becomes INITIALISED only after the server and
		/// handlers start, so an exception from either leaves the instance uninitialised.
		/// </summary>
		public void Initialise ()
		{
			logger.Info ("Initialise");

			if (this.vimListeners.Count == 0) {
				var logMsg = "Initialisation failed: No IVimListener registered";
				logger.Error (logMsg);
				throw new InvalidOperationException (logMsg);
			}

			if (this.state == VimImplState.INITIALISED) {
				var logMsg = "Initialisation failed: Already initialised";
				logger.Error (logMsg);
				throw new InvalidOperationException (logMsg);
			}
				
			StartConnectionServerIfEnabled ();
			InitialiseProtocolHandlers ();

			this.state = VimImplState.INITIALISED;
		}

		private void StartConnectionServerIfEnabled ()
		{
			// In EcrConnectMode terminals are created by the application, so nothing listens for
			// incoming connections.
			if (this.vimConfig.ConnectMode == VimConnectMode.EcrConnectMode) {
				logger.Info ("EcrConnectMode: Not starting connection server");
				return;
			}

			var port = this.vimConfig.TerminalListeningPort;
			// Passes this instance as the IServerListener, so OnConnect and OnUnableToListenOnPort
			// are called back here.
			connectionServer = new ConnectionServer.ConnectionServer (port, this);
			connectionServer.Start ();
		}

		private void InitialiseProtocolHandlers ()
		{
			var allProtocolHandlers = GetTerminalProtocolHandlersFromMap ();

			foreach (IProtocolHandler protocol in allProtocolHandlers) {
				protocol.Initialise ();
			}
		}

		/// <summary>
		/// Runs in any state. Handlers are uninitialised before the map is cleared, because the
		/// handler list is read from the map; clearing first would leave them running. The counter
		/// is reset to match the now empty map.
		/// </summary>
		public void UnInitialise ()
		{
			logger.Info ("UnInitialise");

			StopConnectionServerIfEnabled ();
			UnInitialiseProtocolHandlers ();

			this.state = VimImplState.UNINITIALISED;
			this.terminalMap.Clear ();
			this.terminalCounter.ResetCount ();
		}

		private void StopConnectionServerIfEnabled ()
		{
			if (this.connectionServer != null) {
				this.connectionServer.Stop (); 
			}
		}

		private void UnInitialiseProtocolHandlers ()
		{
			var allProtocolHandlers = GetTerminalProtocolHandlersFromMap ();
			foreach (IProtocolHandler protocol in allProtocolHandlers) {
				protocol.UnInitialise ();
			}
		}

		public void CreateTerminal (TerminalInformation terminalInformation)
		{
			logger.Info ("CreateTerminal: {0}", terminalInformation);

			// All checks run on the caller's thread, so bad input or wrong state throws to the
			// caller. The count is increased only after the other checks pass, so a rejected call
			// uses no slot. The result arrives later as OnTerminalReady on the listeners.
			CheckState ();
			CheckTerminalInformation (terminalInformation);
			UpdateTerminalCount ();

			// Must run in new thread to return instantly
			// This call might hang for a while initializing terminal and it is not reasonable to block the caller
			new Thread (() => {
				// Every created terminal gets an EPAS TCP transport, whatever protocol it names.
				ITransportHandler transportHandler = CreateTransportHandler (terminalInformation);
				IProtocolHandler protocolHandler = CreateProtocolHandler (transportHandler, terminalInformation);
				Terminal terminal = CreateNewTerminal (terminalInformation, protocolHandler);
				StoreTerminalAndNotifyReadyEvent (terminal, protocolHandler);
			}).Start ();
		}

		private void CheckState ()
		{
			// CreateTerminal is allowed only after Initialise and not in TerminalConnectMode,
			// where terminals connect to the server instead.
			if (state == VimImplState.UNINITIALISED) {
				string logMsg = "VIM not initialised";
				logger.Error (logMsg);
				throw new InvalidOperationException (logMsg);
			}
			if (vimConfig.ConnectMode == VimConnectMode.TerminalConnectMode) {
				string logMsg = "Cannot create terminal in TerminalConnectMode";
				logger.Error (logMsg);
				throw new InvalidOperationException (logMsg);
			}
		}

		private void CheckTerminalInformation (TerminalInformation terminalInformation)
		{
			if (terminalInformation == null) {
				var logMsg = "TerminalInformation cannot be null";
				logger.Error (logMsg);
				throw new ArgumentException (logMsg);
			}
			// A serial number already in the map is rejected here, since StoreTerminalInMap could
			// not add it again.
			if (IsTerminalAlreadyInMap (terminalInformation)) {
				var logMsg = "Terminal already exist: " + terminalInformation.SerialNumber;
				logger.Error (logMsg);
				throw new ArgumentException (logMsg);
			}
			CheckProtocolSupport (terminalInformation);
			CheckTerminalConnection (terminalInformation.TerminalConnection);
		}

		private void CheckProtocolSupport (TerminalInformation terminalInformation)
		{
			// Builds a protocol value from the name and version and tests it against the build's
			// supported list with Contains, so the outcome depends on how IntegrationProtocol
			// compares.
			var protocol = new IntegrationProtocol.Builder ()
				.ProtocolName (terminalInformation.ProtocolName)
				.ProtocolVersion (terminalInformation.ProtocolVersion)
				.Build ();
			var supportedProtocols = BuildGeneratedConfig.VimSupportedProtocols;
			if (!supportedProtocols.Contains (protocol)) {
				logger.Error ("Cannot create TransportHandler for unknown protocol: '{0} {1}'", 
					protocol.ProtocolName, protocol.ProtocolVersion);
				throw new ArgumentException ("Unknown protocol: '" +
				protocol.ProtocolName + " " + protocol.ProtocolVersion + "'");
			}
		}

		private void CheckTerminalConnection (TerminalConnection terminalConnection)
		{
			// Only TCP connections are handled; any other type throws. A null connection passes
			// the as test and reaches GetType, which throws NullReferenceException.
			var tcpTerminalConnection = terminalConnection as TcpTerminalConnection;
			if (tcpTerminalConnection != null) {
				CheckTCPTerminalConnection (tcpTerminalConnection);
				return;
			}

			var logMsg = "Unhandled TerminalConnection type: " + terminalConnection.GetType ();
			logger.Error (logMsg);
			throw new ArgumentException (logMsg);
		}

		private void CheckTCPTerminalConnection (TcpTerminalConnection terminalConnection)
		{
			// Created terminals must be EcrInitiated, because this side opens the connection to
			// the terminal's address.
			if (terminalConnection.ConnectionInitiationType != ConnectionInitiationType.EcrInitiated) {
				var logMsg = "ConnectionInitiationType not allowed: " +
				terminalConnection.ConnectionInitiationType.ToString ();
				logger.Error (logMsg);
				throw new ArgumentException (logMsg);
			}
		}

		private void UpdateTerminalCount ()
		{
			// IncreaseCountUnlessAtLimit returning false turns into an ArgumentException for the
			// caller.
			if (!terminalCounter.IncreaseCountUnlessAtLimit ()) {
				var logMsg = "Terminal count already at max level. " +
				"Check 'MaxNumberOfConnectedTerminals' setting in VimConfig.";
				logger.Error (logMsg);
				throw new ArgumentException (logMsg);
			}
		}

		private ITransportHandler CreateTransportHandler (TerminalInformation terminalInformation)
		{
			return CreateEpasTransportHandler (terminalInformation);
		}

		private ITransportHandler CreateEpasTransportHandler (TerminalInformation terminalInformation)
		{
			// The cast succeeds because CheckTerminalConnection has already thrown for any non-TCP
			// connection.
			var connection = (TcpTerminalConnection)terminalInformation.TerminalConnection;
			return new EpasTransportHandler (connection.SocketAddress, vimConfig.ConnectionBrokenDetection);
		}

		private IProtocolHandler CreateProtocolHandler (ITransportHandler transportHandler, 
			TerminalInformation terminalInformation)
		{
			// Compares both name and version against each of three build-generated protocols in
			// turn; the first match picks the handler. With no match the error is logged and null
			// is returned.
			if (terminalInformation.ProtocolName.Equals (BuildGeneratedConfig.EpasRetailerProtocol.ProtocolName
			) && terminalInformation.ProtocolVersion.Equals (BuildGeneratedConfig.EpasRetailerProtocol.ProtocolVersion
			)) {
				return CreateEpasProtocolHandler (transportHandler, terminalInformation);
			} else if (terminalInformation.ProtocolName.Equals (
				BuildGeneratedConfig.VfNexoRetailerProtocol.ProtocolName
			) && terminalInformation.ProtocolVersion.Equals (
				BuildGeneratedConfig.VfNexoRetailerProtocol.ProtocolVersion
			)) {
				return CreateNexoProtocolHandler (transportHandler, terminalInformation);
			} else if (terminalInformation.ProtocolName.Equals (
				BuildGeneratedConfig.VfNexoRetailerProtocolGpa.ProtocolName
			) && terminalInformation.ProtocolVersion.Equals (
				BuildGeneratedConfig.VfNexoRetailerProtocolGpa.ProtocolVersion
			)) {
				return CreateGpaProtocolHandler (transportHandler, terminalInformation);
			} else {
				logger.Error ("Cannot create ProtocolHandler for unknown protocol: {0} {1}", 
					terminalInformation.ProtocolName, terminalInformation.ProtocolVersion);
				return null;
			}
		}

		private IProtocolHandler CreateEpasProtocolHandler (ITransportHandler transportHandler, 
			TerminalInformation terminalInformation)
		{
			// Each factory initialises the handler before returning it, so stored handlers are
			// already running.
			var protocol = new EpasProtocolHandler (vimConfig, systemInformation, transportHandler, terminalInformation);
			protocol.Initialise ();
			return protocol;
		}

		private IProtocolHandler CreateNexoProtocolHandler (ITransportHandler transportHandler, 
			TerminalInformation terminalInformation)
		{
			var nexoProtocolHandler = new NexoProtocolHandler (vimConfig, systemInformation,
				transportHandler, terminalInformation);
			nexoProtocolHandler.Initialise ();
			return nexoProtocolHandler;
		}

		private IProtocolHandler CreateGpaProtocolHandler (ITransportHandler transportHandler, 
			TerminalInformation terminalInformation)
		{
			var gpaProtocolHandler = new GpaProtocolHandler (vimConfig, systemInformation,
				transportHandler, terminalInformation);
			gpaProtocolHandler.Initialise ();
			return gpaProtocolHandler;
		}

		private Terminal CreateNewTerminal (TerminalInformation terminalInformation, IProtocolHandler protocolHandler)
		{
			return new Terminal (terminalInformation, protocolHandler);
		}

		/// <summary>
		/// Unlike the other notifications, this one calls each listener synchronously on the thread
		/// that reports the port failure.
		/// </summary>
		public void OnUnableToListenOnPort (int portNumber)
		{
			var evnt = new VimErrorEvent ("Unable to start listening for connections on " +
			                              "terminalListeningPort: " + portNumber, null);
			foreach (var vimListener in this.vimListeners) {
				vimListener.OnVimError (evnt);
			}
		}

		public void OnConnect (TcpClient tcpClient)
		{
			logger.Info ("New connect...");

			CreateTerminalIdentificationHandler (tcpClient);
		}

		private void CreateTerminalIdentificationHandler (TcpClient tcpClient)
		{
			// Wraps the accepted socket in a transport used only for identification; the
			// identification handler runs on its own thread and reports back through the callbacks
			// below.
			var transportHandler = new IdentificationTransportHandler (tcpClient, vimConfig.ConnectionBrokenDetection);
			var handler = new TerminalIdentificationHandler (transportHandler, this, vimConfig.DebugMode);
			handler.StartTerminalIdentificationHandlerThread ();
		}

		/// <summary>
		/// Decides what happens to an identified terminal. A serial number already in the map is a
		/// reconnect and is accepted without touching the counter. Otherwise, if the counter allows
		/// another terminal, the connect listener decides on a new thread, or without one the
		/// terminal is accepted; if not, it is rejected.
		/// </summary>
		public void OnTerminalIdentificationReceived (TerminalIdentificationEvent evnt)
		{
			TerminalInformation terminalInformation = evnt.TerminalInformation;
			if (IsTerminalAlreadyAccepted (terminalInformation)) {
				logger.Info ("Terminal reconnect: {0}", terminalInformation.SerialNumber);
				AcceptTerminal (evnt.TerminalAcceptor, terminalInformation);
				return;
			}

			if (terminalCounter.IncreaseCountAndCheckLimit ()) {
				if (HasTerminalConnectListener ()) {
					NotifyTerminalConnectEvent (evnt);
				} else {
					AcceptTerminal (evnt.TerminalAcceptor, terminalInformation);
				}
			} else {
				logger.Warn ("Terminal count already at max level.");
				RejectTerminal (evnt.TerminalAcceptor, terminalInformation);
			}
		}

		/// <summary>
		/// A terminal counts as accepted once its serial number is in the map.
		/// </summary>
		public bool IsTerminalAlreadyAccepted (TerminalInformation terminalInformation)
		{
			return IsTerminalAlreadyInMap (terminalInformation);
		}

		private void AcceptTerminal (ITerminalAcceptor terminalAcceptor, TerminalInformation terminalInformation)
		{
			logger.Info ("VIM terminal accept: {0}", terminalInformation.SerialNumber);
			terminalAcceptor.Accept ();
		}

		private void RejectTerminal (ITerminalAcceptor terminalAcceptor, TerminalInformation terminalInformation)
		{
			logger.Info ("VIM terminal reject: {0}", terminalInformation.SerialNumber);
			terminalAcceptor.Reject ();
		}

		private bool HasTerminalConnectListener ()
		{
			return !(terminalConnectListener == null);
		}

		private void NotifyTerminalConnectEvent (TerminalIdentificationEvent evnt)
		{
			// The event carries the acceptor, so the connect listener, not this class, accepts or
			// rejects the terminal.
			var terminalConnectEvent = new TerminalConnectEvent (evnt.TerminalAcceptor, evnt.TerminalInformation);
			LogTerminalConnectEvent (terminalConnectEvent);
			NotifyTerminalConnectOnNewThread (terminalConnectListener, terminalConnectEvent);
		}

		private static void LogTerminalConnectEvent (TerminalConnectEvent terminalConnectEvent)
		{
			logger.Info ("Terminal connected: {0}", terminalConnectEvent);
		}

		private static void NotifyTerminalConnectOnNewThread (ITerminalConnectListener terminalConnectListener, 
			TerminalConnectEvent terminalConnectEvent)
		{
			// With no listener the event is only logged at debug level and the terminal is left
			// undecided.
			if (terminalConnectListener == null) {
				logger.Debug ("No connect listener");
				return;
			}

			new Thread (() => {
				terminalConnectListener.OnTerminalConnect (terminalConnectEvent);
			}).Start ();
		}

		/// <summary>
		/// Three outcomes. Known serial with matching details: the new transport is handed to the
		/// existing protocol handler and a Reestablished event goes to that terminal's ApiListener.
		/// Known serial with changed details, such as a new TerminalId: the old entry is removed
		/// and a new terminal is built. Unknown serial: a new terminal is built.
		/// </summary>
		public void OnTerminalAccepted (TerminalInformation terminalInformation, ITransportHandler transportHandler)
		{
			if (IsTerminalAlreadyInMap (terminalInformation)) {
				if (IsTerminalInformationMatch (terminalInformation)) {
					logger.Debug ("Terminal: {0} TransportHandler handover", terminalInformation.SerialNumber);
					HandoverTerminalTransportHandler (terminalInformation, transportHandler);
					NotifyTerminalReconnectionEvent (terminalInformation);
				} else {
					logger.Warn ("Terminal: {0} Information changed. " +
					             "TerminalId: '{1}' Protocol: '{2} {3}'",
						terminalInformation.SerialNumber, terminalInformation.TerminalId,
						terminalInformation.ProtocolName, terminalInformation.ProtocolVersion);
					// Removal must come before HandleNewTerminal, because StoreTerminalInMap adds
					// under the same serial number.
					RemoveTerminalProtocolFromMap (terminalInformation);
					HandleNewTerminal (terminalInformation, transportHandler);
				}
			} else {
				HandleNewTerminal (terminalInformation, transportHandler);
			}
		}

		public void OnTerminalRejected (TerminalInformation terminalInformation)
		{
			// Undoes the increment made by IncreaseCountAndCheckLimit when the terminal was
			// identified.
			terminalCounter.DecreaseCount ();
		}

		/// <summary>
		/// SerialNumber already matches through the map lookup; this compares TerminalId, protocol
		/// name, protocol version and connection.
		/// </summary>
		private bool IsTerminalInformationMatch (TerminalInformation newTerminalInformation)
		{
			TerminalInformation oldTerminalInformation = GetTerminalFromMap (newTerminalInformation).TerminalInformation;
			return oldTerminalInformation != null &&
			oldTerminalInformation.TerminalId.Equals (newTerminalInformation.TerminalId) &&
			oldTerminalInformation.ProtocolName.Equals (newTerminalInformation.ProtocolName) &&
			oldTerminalInformation.ProtocolVersion.Equals (newTerminalInformation.ProtocolVersion) &&
			IsTerminalConnectionMatch (oldTerminalInformation.TerminalConnection, 
				newTerminalInformation.TerminalConnection);
		}

		/// <summary>
		/// Different connection types never match. For TCP, only initiation and management types
		/// are compared, not the address, so a terminal reconnecting from a new address still
		/// matches. Two non-TCP connections of the same type always match.
		/// </summary>
		private bool IsTerminalConnectionMatch (TerminalConnection oldConnection, TerminalConnection newConnection)
		{
			if (!oldConnection.GetType ().Equals (newConnection.GetType ())) {
				return false;
			}
			bool isMatch = true;
			var tcpOldConnection = oldConnection as TcpTerminalConnection;
			if (tcpOldConnection != null) {
				var tcpNewConnection = newConnection as TcpTerminalConnection;
				if (tcpNewConnection != null) {
					isMatch = tcpOldConnection.ConnectionInitiationType == tcpNewConnection.ConnectionInitiationType
					&& tcpOldConnection.ConnectionManagementType == tcpNewConnection.ConnectionManagementType;
				}
			}
			return isMatch;
		}

		private void HandoverTerminalTransportHandler (TerminalInformation terminalInformation, 
			ITransportHandler transportHandler)
		{
			var terminalProtocol = GetTerminalProtocolFromMap (terminalInformation);
			// Reuses the existing protocol handler and terminal; only the transport underneath is
			// replaced.
			terminalProtocol.ProtocolHandler.HandoverTransport (transportHandler);
		}

		private void NotifyTerminalReconnectionEvent (TerminalInformation terminalInformation)
		{
			Terminal terminal = GetTerminalFromMap (terminalInformation);
			ConnectionChangedEvent connectionChangedEvent = BuildConnectionReestablishedEvent (terminalInformation);
			LogConnectionChangedEvent (connectionChangedEvent);
			NotifyConnectionChangedOnNewThread (terminal.ApiListener, connectionChangedEvent);
		}

		private static ConnectionChangedEvent BuildConnectionReestablishedEvent (
			TerminalInformation terminalInformation)
		{
			// The timestamp is local time from DateTime.Now.
			return new ConnectionChangedEvent.Builder ()
				.TerminalId (terminalInformation.TerminalId)
				.TerminalInformation (terminalInformation)
				.Timestamp (DateTime.Now)
				.Type (ConnectionChangedEventType.Reestablished)
				.Build ();
		}

		private static void LogConnectionChangedEvent (ConnectionChangedEvent connectionChangedEvent)
		{
			logger.Warn ("Terminal connection change: {0}", connectionChangedEvent);
		}

		private static void NotifyConnectionChangedOnNewThread (IVimApiListener apiListener,
			ConnectionChangedEvent connectionChangedEvent)
		{
			// Reconnection events go to the terminal's own ApiListener, not to the VIM listeners;
			// without one the change is only logged.
			if (apiListener == null) {
				logger.Error ("Unable to notify ECR about connection change: {0}. No apiListener available",
					connectionChangedEvent.Type);
				return;
			}

			new Thread (() => {
				apiListener.OnConnectionChangedEvent (connectionChangedEvent);
			}).Start ();
		}

		/// <summary>
		/// Runs on the thread that delivered the accept callback, so building and initialising the
		/// protocol handler happens there.
		/// </summary>
		private void HandleNewTerminal (TerminalInformation terminalInformation, ITransportHandler tipTransportHandler)
		{
			ITransportHandler transportHandler = ConvertTransportHandler (tipTransportHandler);
			IProtocolHandler protocolHandler = CreateProtocolHandler (transportHandler, terminalInformation);
			Terminal terminal = CreateNewTerminal (terminalInformation, protocolHandler);
			StoreTerminalAndNotifyReadyEvent (terminal, protocolHandler);
		}

		private ITransportHandler ConvertTransportHandler (ITransportHandler tipTransportHandler)
		{
			// Builds an EPAS transport without an address and fills it through Handover from the
			// identification transport, so both paths store an EPAS transport.
			var transportHandler = new EpasTransportHandler (vimConfig.ConnectionBrokenDetection);
			transportHandler.Handover (tipTransportHandler);
			return transportHandler;
		}

		private void StoreTerminalAndNotifyReadyEvent (Terminal terminal, IProtocolHandler protocolHandler)
		{
			// The terminal is stored before the ready event is sent, so listeners reacting to it
			// already find it in the map.
			StoreTerminalInMap (terminal, protocolHandler);
			NotifyTerminalReadyEvent (terminal);
		}

		private void NotifyTerminalReadyEvent (Terminal terminal)
		{
			var readyEvent = new TerminalReadyEvent (terminal);
			LogTerminalReadyEvent (readyEvent);
			NotifyTerminalReadyOnNewThread (vimListeners, readyEvent);
		}

		private static void LogTerminalReadyEvent (TerminalReadyEvent readyEvent)
		{
			logger.Info ("Terminal ready: {0}, {1}", 
			             readyEvent.Terminal.TerminalInformation.SerialNumber, readyEvent);
		}

		private static void NotifyTerminalReadyOnNewThread (List<IVimListener> listeners, 
			TerminalReadyEvent readyEvent)
		{
			// One thread calls all listeners in registration order; an exception from one listener
			// ends the loop for the listeners after it.
			new Thread (() => {
				foreach (var listener in listeners) {
					listener.OnTerminalReady (readyEvent);
				}
			}).Start ();
		}

		private bool IsTerminalAlreadyInMap (TerminalInformation terminalInformation)
		{
			return terminalMap.ContainsKey (terminalInformation.SerialNumber);
		}

		private Terminal GetTerminalFromMap (TerminalInformation terminalInformation)
		{
			return GetTerminalProtocolFromMap (terminalInformation).Terminal;
		}

		private TerminalProtocol GetTerminalProtocolFromMap (TerminalInformation terminalInformation)
		{
			// The indexer throws KeyNotFoundException for an unknown serial, so callers check
			// IsTerminalAlreadyInMap first.
			return terminalMap [terminalInformation.SerialNumber];
		}

		private List<IProtocolHandler> GetTerminalProtocolHandlersFromMap ()
		{
			// Copies the handlers into a new list, so the callers' loops run over a snapshot
			// rather than the map itself.
			var protocolHandlers = new List<IProtocolHandler> ();
			foreach (TerminalProtocol terminalProtocol in terminalMap.Values) {
				protocolHandlers.Add (terminalProtocol.ProtocolHandler);
			}
			return protocolHandlers;
		}

		private void StoreTerminalInMap (Terminal terminal, IProtocolHandler protocol)
		{
			var terminalProtocol = new TerminalProtocol (terminal, protocol);
			// Dictionary.Add throws ArgumentException if the serial number is already present.
			terminalMap.Add (terminal.TerminalInformation.SerialNumber, terminalProtocol);
		}

		private void RemoveTerminalProtocolFromMap (TerminalInformation terminalInformation)
		{
			terminalMap.Remove(terminalInformation.SerialNumber);
		}
	}
}
