/*
 * Runs the terminal identification handshake on its own thread. Transport callbacks and the accept
 * or reject decisions are turned into events on a blocking queue, and one loop thread takes and
 * handles them in order. A received TIP or GPA message is parsed and validated, and a
 * TerminalInformation is built from it. The listener then gets an identification event that
 * carries an accept handler built around this instance. Accepting sends a TIP success response
 * (none for GPA), notifies the listener and ends the loop; rejecting sends a TIP refusal, notifies
 * the listener and closes the connection. StartTerminalIdentificationHandlerThread must be called
 * before the connection is opened and anything is processed.
 */
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Api.TerminalInformation.TerminalConnection;
using Ixdara.Vim.Internal.Global;
using Ixdara.Vim.Internal.Protocol.Gpa.Json;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.Util;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ixdara.Vim.Internal.TerminalIdentification
{
	internal class TerminalIdentificationHandler : ITransportConnectionListener
	{
		private static readonly Logger logger = LogManager.GetLogger(typeof(TerminalIdentificationHandler).ToString());
		private readonly TipMessageEnvelopeConverter tipMessageConverter;
		private readonly GpaMessageEnvelopeConverter gpaMessageConverter;
		private readonly ITransportHandler transportHandler;
		private readonly ITerminalIdentificationListener terminalIdentificationListener;

		/// <summary>
		/// Shared by the callback threads that add events and the single loop thread that takes
		/// them. Take blocks until an event arrives.
		/// </summary>
		private readonly BlockingCollection<IdentificationHandlerEvent> eventQueue = new BlockingCollection<IdentificationHandlerEvent>();
		/// <summary>
		/// Cleared only on the loop thread, by a Terminate event, and never set back to true. A
		/// thread started afterwards would still open the connection, but its loop would exit at
		/// once.
		/// </summary>
		private bool keepRunning = true;
		
		internal TerminalIdentificationHandler(
			ITransportHandler transportHandler, 
			ITerminalIdentificationListener terminalIdentificationListener,
			bool debugMode
		) {
			this.transportHandler = transportHandler;
			this.terminalIdentificationListener = terminalIdentificationListener;

			tipMessageConverter = new TipMessageEnvelopeConverter(debugMode);
			gpaMessageConverter = new GpaMessageEnvelopeConverter(debugMode);
			
			// Registers for callbacks before any connection is opened, so every event from the
			// connection opened in RunThread reaches the queue.
			transportHandler.SetTransportConnectionListener(this);
		}
		
		/// <summary>
		/// Only enqueues the decision. The response and the listener notification happen later on
		/// the loop thread, in queue order.
		/// </summary>
		public void TerminalAccept(TerminalInformation terminalInformation) {
			IdentificationHandlerEvent terminalAcceptEvent = CreateTerminalAcceptEvent(terminalInformation);
			NotifyEvent(terminalAcceptEvent);
		}

		private IdentificationHandlerEvent CreateTerminalAcceptEvent(TerminalInformation terminalInformation) {
			return new IdentificationHandlerEvent(IdentificationHandlerEventType.TerminalAccept, null, terminalInformation);
		}

		public void TerminalReject(TerminalInformation terminalInformation) {
			IdentificationHandlerEvent terminalRejectEvent = CreateTerminalRejectEvent(terminalInformation);
			NotifyEvent(terminalRejectEvent);
		}

		private IdentificationHandlerEvent CreateTerminalRejectEvent(TerminalInformation terminalInformation) {
			return new IdentificationHandlerEvent(IdentificationHandlerEventType.TerminalReject, null, terminalInformation);
		}

		/// <summary>
		/// Each call starts a new thread, which both opens the connection and runs the loop until a
		/// Terminate event is handled.
		/// </summary>
		public void StartTerminalIdentificationHandlerThread() {
			new Thread(RunThread).Start();
		}

		private void RunThread() {
			logger.Info("Start TerminalIdentificationHandler");

			// Callbacks that fire before the loop starts are not lost, because they wait in the
			// queue.
			StartListeningForRequest();
			HandleEventLoop();
			
			logger.Info("Exit TerminalIdentificationHandler");
		}

		private void StartListeningForRequest() {
			transportHandler.OpenConnection();
		}

		/// <summary>
		/// Only logs. No event is queued, so the loop keeps waiting for events.
		/// </summary>
		public void OnConnectFailed() {
			logger.Error("TerminalIdentificationHandler onConnectFailed!");
		}

		public void OnDataReceived(TransportData data) {
			IdentificationHandlerEvent receiveEvent = CreateReceiveEvent(data);
			NotifyEvent(receiveEvent);
		}

		private IdentificationHandlerEvent CreateReceiveEvent(TransportData data) {
			// The bytes are decoded before the type is checked, so a discarded message can still
			// be logged as text.
			string message = BytesUtil.ConvertUTF8BytesToString(data.Bytes);
			
			IdentificationHandlerEventType? eventType = GetIdentificationHandlerEventType(data.Type);
			if(eventType.HasValue)
				return new IdentificationHandlerEvent(eventType.Value, message, null);
			
			logger.Error("Unhandled TransportDataType: '{0}'. Discarding message: '{1}'", data.Type, message);
			return null;
		}

		/// <summary>
		/// Only the two identification types map to an event type. Any other type gives null, which
		/// CreateReceiveEvent logs and turns into a null event that NotifyEvent drops.
		/// </summary>
		private IdentificationHandlerEventType? GetIdentificationHandlerEventType(TransportDataType type) {
			switch (type) {
				case TransportDataType.IdentificationTip:
					return IdentificationHandlerEventType.ReceiveTip;
				case TransportDataType.IdentificationNexo:
					return IdentificationHandlerEventType.ReceiveNexo;
				default:
					return null;
			}
		}

		public void OnConnectionClosed() {
			IdentificationHandlerEvent connectionClosedEvent = CreateConnectionClosedEvent();
			NotifyEvent(connectionClosedEvent);
		}

		private IdentificationHandlerEvent CreateConnectionClosedEvent() {
			return new IdentificationHandlerEvent(IdentificationHandlerEventType.ConnectionClosed, null, null);
		}

		/// <summary>
		/// Neither the data nor the reason is carried into the event.
		/// </summary>
		public void OnSendFailed(TransportData data, String reason) {
			IdentificationHandlerEvent sendFailedEvent = CreateSendFailedEvent();
			NotifyEvent(sendFailedEvent);
		}

		private IdentificationHandlerEvent CreateSendFailedEvent() {
			return new IdentificationHandlerEvent(IdentificationHandlerEventType.SendFailed, null, null);
		}

		private void HandleEventLoop() {
			try {
				// keepRunning is checked only after each event is handled, so events queued behind
				// a Terminate event are never processed.
				while (keepRunning) {
					IdentificationHandlerEvent specEvent = WaitForEvent();
					HandleEvent(specEvent);
				}
			} catch (Exception e) {
				logger.Error(e, "Exception in event loop");
			}
		}

		private void NotifyEvent(IdentificationHandlerEvent evnt) {
			// Null events come from CreateReceiveEvent for unhandled data types.
			if (evnt == null)
				return;

			// Failures are logged and the event is dropped, so the exception does not reach the
			// calling transport thread.
			try {
				eventQueue.Add(evnt);
			} catch (Exception e) {
				logger.Error(e, "Failed to put event in queue:");
			}
		}

		private IdentificationHandlerEvent WaitForEvent() {
			return eventQueue.Take();
		}		

		private void HandleEvent(IdentificationHandlerEvent evnt) {
			if (evnt == null)
				return;
			
			LogEvent(evnt);

			// Event types not listed here reach the default case and are ignored.
			switch (evnt.Type) {
				case IdentificationHandlerEventType.ReceiveTip:
				case IdentificationHandlerEventType.ReceiveNexo:
					HandleReceiveEvent(evnt);
					break;
				case IdentificationHandlerEventType.TerminalAccept:
					HandleTerminalAcceptEvent(evnt);
					break;
				case IdentificationHandlerEventType.TerminalReject:
					HandleTerminalRejectEvent(evnt);
					break;
				case IdentificationHandlerEventType.SendFailed:
					HandleSendFailedEvent();
					break;
				case IdentificationHandlerEventType.ConnectionClosed:
					HandleConnectionClosedEvent();
					break;
				case IdentificationHandlerEventType.Terminate:
					keepRunning = false;
					break;
				default:
					break;
			}
		}

		private void LogEvent(IdentificationHandlerEvent evnt) {
			logger.Debug("Handle event: Type: {0}, Load: {1}", evnt.Type, evnt.Load);
		}

		private void HandleReceiveEvent(IdentificationHandlerEvent evnt) {
			// The load is the decoded message text, and it is null for event types that carry no
			// load.
			string message = evnt.Load;
			if (message == null) {
				logger.Error("Discarding Receive event with no load");
				return;
			}

			if (evnt.Type == IdentificationHandlerEventType.ReceiveTip) {
				HandleTipMessage(message);
			}
			else if (evnt.Type == IdentificationHandlerEventType.ReceiveNexo) {
				HandleGpaMessage(message);
			}
		}

		private void HandleTipMessage(string message) {
			TipMessageEnvelope tipMessageEnvelope = tipMessageConverter.ConvertJsonToEnvelope(message);
			// Covers a parse failure, where the converter returns a null envelope, as well as
			// failed field checks. The terminal gets a MessageFormat failure before the connection
			// is closed.
			if (!IsValidTipMessage(tipMessageEnvelope)) {
				logger.Error("Invalid TIP message received. Message: {0}", message);
				SendTipFailureResponseToTerminal(TIPErrorCondition.MessageFormat);
				transportHandler.CloseConnection();
				return;
			}

			// A response, even a valid one, is unexpected from a terminal here, so the connection
			// is closed without any reply.
			if (!tipMessageEnvelope.IsRequest()) {
				logger.Error("Unexpected TIP message received. Message: {0}", message);
				transportHandler.CloseConnection();
				return;
			}

			// Checked after validation, so a request that arrives after the connection dropped is
			// neither answered nor reported to the listener.
			if (!transportHandler.IsConnected()) {
				logger.Warn("Connection already closed. Discarding received TIP request.");
				return;
			}
			
			HandleReceivedTipRequest(tipMessageEnvelope.POIIdentificationRequest);
		}

		private bool IsValidTipMessage(TipMessageEnvelope tipMessageEnvelope) {
			return tipMessageEnvelope?.IsValid() ?? false;
		}
		
		private void HandleReceivedTipRequest(POIIdentificationRequest request) {
			// The terminal's own Protocol comes first, followed by each new valid entry of
			// SupportedProtocols. For example, Protocol A1 with SupportedProtocols [A1, B2,
			// invalid] gives [A1, B2].
			List<IntegrationProtocol> terminalSupportedProtocols = BuildTerminalSupportedProtocolsList(request);
			
			List<IntegrationProtocol> commonlySupportedProtocols = BuildCommonlySupportedProtocolsList(terminalSupportedProtocols);
			// Empty when nothing the terminal offers appears in VimSupportedProtocols.
			if (commonlySupportedProtocols.Count == 0) {
				logger.Error("TIP request with no supported protocols received.");
				SendTipFailureResponseToTerminal(TIPErrorCondition.UnavailableService);
				transportHandler.CloseConnection();
				return;
			}

			// ChooseProtocol throws if neither preferred protocol is in the common list, and that
			// exception ends the event loop.
			IntegrationProtocol chosenProtocol = ChooseProtocol(commonlySupportedProtocols);
			TerminalInformation terminalInformation = BuildTerminalInformation(request, chosenProtocol);
			if (terminalInformation == null) {
				logger.Error("Failed to identify terminal. TerminalInformation is null");
				transportHandler.CloseConnection();
				return;
			}
			
			NotifyTerminalIdentificationReceived(terminalIdentificationListener, terminalInformation);
		}

		private List<IntegrationProtocol> BuildTerminalSupportedProtocolsList(POIIdentificationRequest request) {
			List<IntegrationProtocol> terminalSupportedProtocols = new List<IntegrationProtocol>();

			IntegrationProtocol terminalProtocol = ToIntegrationProtocol(request.Protocol);
			if (terminalProtocol != null)
				terminalSupportedProtocols.Add(terminalProtocol);

			TIPProtocol[] tipSupportedProtocols = request.SupportedProtocols;
			if (tipSupportedProtocols != null) {
				foreach (TIPProtocol tipProtocol in tipSupportedProtocols) {
				
					IntegrationProtocol protocol = ToIntegrationProtocol(tipProtocol);
					
					// Duplicates are detected with IntegrationProtocol's own equality.
					if (protocol != null && !terminalSupportedProtocols.Contains(protocol))
						terminalSupportedProtocols.Add(protocol);
				}
			}

			return terminalSupportedProtocols;
		}

		/// <summary>
		/// A null protocol, or one the builder refuses, ends in the catch and yields null, and
		/// callers skip that null.
		/// </summary>
		private IntegrationProtocol ToIntegrationProtocol(TIPProtocol protocol) {
			try {
				return new IntegrationProtocol.Builder()
					.ProtocolName(protocol.Name)
					.ProtocolVersion(protocol.Version)
					.Build();
			} catch (Exception) {
				logger.Warn("Discarding invalid protocol: '{0} {1}'", protocol?.Name, protocol?.Version);
				return null;
			}
		}

		private List<IntegrationProtocol> BuildCommonlySupportedProtocolsList(List<IntegrationProtocol> terminalSupportedProtocols) {
			// Intersect keeps the order of the terminal's list and drops duplicates.
			return terminalSupportedProtocols
				.Intersect(BuildGeneratedConfig.VimSupportedProtocols)
				.ToList();
		}

		private IntegrationProtocol ChooseProtocol(List<IntegrationProtocol> commonlySupportedProtocols) {
			// The preference is fixed: VfNexoRetailerProtocol wins over EpasRetailerProtocol
			// whatever order the terminal listed them in.
			if (commonlySupportedProtocols.Contains(BuildGeneratedConfig.VfNexoRetailerProtocol))
				return BuildGeneratedConfig.VfNexoRetailerProtocol;

			if (commonlySupportedProtocols.Contains(BuildGeneratedConfig.EpasRetailerProtocol))
				return BuildGeneratedConfig.EpasRetailerProtocol;
			
			throw new InvalidOperationException("Error choosing protocol");
		}

		private TerminalInformation BuildTerminalInformation(POIIdentificationRequest request, IntegrationProtocol chosenProtocol) {
			if (request == null)
				return null;
			
			TransportConnectionInfo connectionInfo = transportHandler.GetTransportConnectionInfo();
			
			// POITerminal is non-null here because IsValid required its serial number.
			return new TerminalInformation.Builder()
				.SerialNumber(request.POITerminal.POISerialNumber)
				.TerminalId(request.POITerminal.POIID)
				.ProtocolName(chosenProtocol.ProtocolName)
				.ProtocolVersion(chosenProtocol.ProtocolVersion)
				.SubDevices(ToTerminalSubDevices(request.POITerminal.SubDevice))
				.TerminalConnection(new TcpTerminalConnection.Builder()
					.SocketAddress(connectionInfo.SocketAddress)
					.ConnectionInitiationType(ConnectionInitiationType.TerminalInitiated)
					.ConnectionManagementType(ConnectionManagementType.ConnectionPersistent)
					.Build()
				)
				.Build();
		}

		private static List<TerminalSubDevice> ToTerminalSubDevices(TIPSubDevice[] subDevices) {
			// A null or empty array gives an empty list rather than null.
			if (subDevices == null || subDevices.Length == 0)
				return new List<TerminalSubDevice>();

			List<TerminalSubDevice> terminalSubDevices = new List<TerminalSubDevice>(subDevices.Length);
			foreach (TIPSubDevice subDevice in subDevices) {
				// Null entries and entries with a blank ID are logged and skipped, so the result
				// can be shorter than the input.
				if (IsValidSubDevice(subDevice))
					terminalSubDevices.Add(ToTerminalSubDevice(subDevice));
				else
					logger.Warn("Invalid subDevice received in TIP request");
			}
			return terminalSubDevices;
		}
		
		private static bool IsValidSubDevice(TIPSubDevice subDevice) {
			return subDevice != null && !string.IsNullOrWhiteSpace(subDevice.ID);
		}

		private static TerminalSubDevice ToTerminalSubDevice(TIPSubDevice subDevice) {
			return new TerminalSubDevice(ToTerminalSubDeviceType(subDevice.Type), subDevice.ID);
		}

		/// <summary>
		/// Any other value maps to Unknown.
		/// </summary>
		private static TerminalSubDeviceType ToTerminalSubDeviceType(TIPSubDeviceType type) {
			switch (type) {
				case TIPSubDeviceType.Hardware:
					return TerminalSubDeviceType.Hardware;
				case TIPSubDeviceType.Logical:
					return TerminalSubDeviceType.Logical;
				default:
					return TerminalSubDeviceType.Unknown;
			}
		}

		private void HandleGpaMessage(string message) {
			GpaMessageEnvelope gpaMessageEnvelope = gpaMessageConverter.ConvertJsonToEnvelope(message);
			// Unlike the TIP path, no failure response is sent for an invalid GPA message; the
			// connection is simply closed.
			if (!IsValidGpaMessage(gpaMessageEnvelope)) {
				logger.Error("Invalid GPA message received. Message: {0}", message);
				transportHandler.CloseConnection();
				return;
			}

			if (!IsIdentificationMessage(gpaMessageEnvelope)) {
				logger.Error("Unexpected GPA message received. Message: {0}", message);
				transportHandler.CloseConnection();
				return;
			}
			
			if (!transportHandler.IsConnected()) {
				logger.Warn("Connection already closed. Discarding received GPA request.");
				return;
			}

			HandleReceivedGpaRequest(gpaMessageEnvelope.SaleToPOIRequest);
		}

		private bool IsValidGpaMessage(GpaMessageEnvelope gpaMessageEnvelope) {
			return gpaMessageEnvelope?.IsValid() ?? false;
		}
		
		private bool IsIdentificationMessage(GpaMessageEnvelope gpaMessageEnvelope) {
			// Only a request that carries an EventNotification counts as an identification.
			return gpaMessageEnvelope.IsRequest() && gpaMessageEnvelope.SaleToPOIRequest.EventNotification != null;
		}

		private void HandleReceivedGpaRequest(GpaSaleToPOIRequest request) {
			TerminalInformation terminalInformation = BuildTerminalInformation(request);
			if (terminalInformation == null) {
				logger.Error("Failed to identify terminal. TerminalInformation is null");
				transportHandler.CloseConnection();
				return;
			}
			
			NotifyTerminalIdentificationReceived(terminalIdentificationListener, terminalInformation);
		}

		private TerminalInformation BuildTerminalInformation(GpaSaleToPOIRequest request) {
			TransportConnectionInfo connectionInfo = transportHandler.GetTransportConnectionInfo();
			
			// The serial number comes from the header's POIID, and the protocol is always the
			// fixed GPA one. The accept and reject handlers compare against that name to decide
			// whether to skip a TIP response.
			return new TerminalInformation.Builder()
				.SerialNumber(request.MessageHeader.POIID)
				.ProtocolName(BuildGeneratedConfig.VfNexoRetailerProtocolGpa.ProtocolName)
				.ProtocolVersion(BuildGeneratedConfig.VfNexoRetailerProtocolGpa.ProtocolVersion)
				.TerminalConnection(new TcpTerminalConnection.Builder()
					.SocketAddress(connectionInfo.SocketAddress)
					.ConnectionInitiationType(ConnectionInitiationType.TerminalInitiated)
					.ConnectionManagementType(ConnectionManagementType.ConnectionPersistent)
					.Build())
				.Build();
		}
		
		private void NotifyTerminalIdentificationReceived(ITerminalIdentificationListener listener,
			TerminalInformation terminalInformation) {

			TerminalIdentificationEvent evnt = CreateTerminalIdentificationEvent(terminalInformation);
			listener.OnTerminalIdentificationReceived(evnt);
		}

		private TerminalIdentificationEvent CreateTerminalIdentificationEvent(TerminalInformation terminalInformation) {
			// The accept handler is given this instance together with the terminal information,
			// the same pair that TerminalAccept and TerminalReject take.
			TerminalAcceptHandler terminalAcceptHandler = new TerminalAcceptHandler(terminalInformation, this);
			return new TerminalIdentificationEvent(terminalInformation, terminalAcceptHandler);
		}
		
		private void HandleTerminalAcceptEvent(IdentificationHandlerEvent evnt) {
			TerminalInformation terminalInformation = evnt.TerminalInformation;

			// The protocol name decides whether a TIP response is sent: terminals identified over
			// GPA carry the GPA protocol name and get no reply.
			if (terminalInformation.ProtocolName.Equals(BuildGeneratedConfig.VfNexoRetailerProtocolGpa.ProtocolName))
				logger.Info("GPA terminal accepted. Not sending any response.");
			else
				SendTipAcceptResponseToTerminal(terminalInformation);
			
			NotifyTerminalAccepted(terminalIdentificationListener, terminalInformation);
			// The connection stays open and is handed to the listener with the terminal
			// information; only this loop ends.
			StopTerminalIdentificationHandlerThread();
		}

		private void SendTipAcceptResponseToTerminal(TerminalInformation terminalInformation) {
			POIIdentificationResponse response = CreateTipAcceptResponse(terminalInformation);
			string message = tipMessageConverter.ConvertResponseToJson(response);
			SendTipMessage(message);
		}

		/// <summary>
		/// ChosenProtocol echoes the protocol picked by ChooseProtocol, so the response passes
		/// HasValidChosenProtocol and tells the terminal which protocol to use.
		/// </summary>
		private POIIdentificationResponse CreateTipAcceptResponse(TerminalInformation terminalInformation) {
			return new POIIdentificationResponse {
				Response = new TIPResponse {
					Result = TIPResult.Success
				},
				ChosenProtocol = new TIPProtocol {
					Name = terminalInformation.ProtocolName,
					Version = terminalInformation.ProtocolVersion
				}
			};
		}

		/// <summary>
		/// The null check only logs, and in that case the listener is not called.
		/// </summary>
		private void NotifyTerminalAccepted(ITerminalIdentificationListener listener, TerminalInformation terminalInformation) {
			if (terminalInformation == null) {
				logger.Error("Failed to notify terminal accepted. TerminalInformation is null");
				return;
			}
			
			listener.OnTerminalAccepted(terminalInformation, transportHandler);
		}

		private void HandleTerminalRejectEvent(IdentificationHandlerEvent evnt) {
			if (evnt.TerminalInformation.ProtocolName.Equals(BuildGeneratedConfig.VfNexoRetailerProtocolGpa.ProtocolName))
				logger.Info("GPA terminal rejected. Not sending any response.");
			else
				SendTipFailureResponseToTerminal(TIPErrorCondition.Refusal);
			
			NotifyTerminalRejected(terminalIdentificationListener, evnt.TerminalInformation);
			// Unlike acceptance, the loop is not stopped here. It runs until a later event, such
			// as ConnectionClosed, queues Terminate.
			transportHandler.CloseConnection();
		}

		private void SendTipFailureResponseToTerminal(TIPErrorCondition errorCondition) {
			POIIdentificationResponse response = CreateTipFailureResponse(errorCondition);
			string message = tipMessageConverter.ConvertResponseToJson(response);
			SendTipMessage(message);
		}

		/// <summary>
		/// No ChosenProtocol is set, which HasValidChosenProtocol allows.
		/// </summary>
		private POIIdentificationResponse CreateTipFailureResponse(TIPErrorCondition errorCondition) {
			return new POIIdentificationResponse {
				Response = new TIPResponse {
					Result = TIPResult.Failure,
					ErrorCondition = errorCondition
				}
			};
		}

		private void NotifyTerminalRejected(ITerminalIdentificationListener listener, TerminalInformation terminalInformation) {
			if (terminalInformation == null) {
				logger.Error("Failed to notify terminal rejected. TerminalInformation is null");
				return;
			}
			
			listener.OnTerminalRejected(terminalInformation);
		}

		/// <summary>
		/// The order is close, queue Terminate, then UnInitialise. Events already queued ahead of
		/// Terminate are still handled after this returns.
		/// </summary>
		private void HandleSendFailedEvent() {
			logger.Info("Send failed during terminal identification process");
			transportHandler.CloseConnection();
			StopTerminalIdentificationHandlerThread();
			transportHandler.UnInitialise();
		}

		private void HandleConnectionClosedEvent() {
			logger.Info("Connection closed during terminal identification process");
			StopTerminalIdentificationHandlerThread();
		}

		/// <summary>
		/// This is public and only queues Terminate, so events queued before the call are still
		/// handled first.
		/// </summary>
		public void StopTerminalIdentificationHandlerThread() {
			IdentificationHandlerEvent terminateEvent = CreateTerminateEvent();
			NotifyEvent(terminateEvent);
		}

		private IdentificationHandlerEvent CreateTerminateEvent() {
			return new IdentificationHandlerEvent(IdentificationHandlerEventType.Terminate, null, null);
		}

		/// <summary>
		/// Every response goes out as IdentificationTip data; the GPA path never sends through
		/// here.
		/// </summary>
		private void SendTipMessage(string message) {
			logger.Debug("Sending TIP response: {0}", message);
			byte[] bytes = BytesUtil.ConvertStringToUTF8Bytes(message);
			
			transportHandler.SendData(new TransportData(TransportDataType.IdentificationTip, bytes));
		}
	}
}
