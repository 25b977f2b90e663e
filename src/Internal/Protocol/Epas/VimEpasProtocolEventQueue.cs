/*
 * Runs all protocol work for one terminal connection on a single background thread that reads from
 * a blocking queue. Callers on any thread post events through NotifyEvent: sends come from
 * SendRequest and SendResponse, timeouts from timer callbacks, and Quit from Close. The loop
 * handles them one at a time in order. For a send, it starts any response timer and then writes
 * the UTF-8 payload to the transport. For a received message, it checks the message and routes it
 * to a request or response handler for the session named by its SaleID.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;

using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.Util;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.Protocol.Epas.Handlers;
using NLog;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    internal class VimEpasProtocolEventQueue : IVimEpasProtocolSender
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(VimEpasProtocolEventQueue).ToString());
        /// <summary>
        /// Set by Start and cleared by Run when the loop exits; Start reads it to decide whether a
        /// loop is already running.
        /// </summary>
        private Thread EventQueueThread;

        private readonly VimEpasSessionMap sessionMap;
        private readonly VimEpasTerminalInformation epasTerminalInformation;
        private readonly IVimTransportHandler transportHandler;
        private IVimApiListener apiListener;
        /// <summary>
        /// Checked by the loop before each Take; cleared when a Quit event is handled and set again
        /// by Start before a new thread begins.
        /// </summary>
        private bool keepRunning = true;
        /// <summary>
        /// Set by Close from the caller's thread so Start can tell a loop that is still working
        /// through to its Quit event from one that is running normally.
        /// </summary>
        private volatile bool closing;

        /// <summary>
        /// Unbounded first-in first-out queue shared by every producer thread and the single loop
        /// thread that consumes it.
        /// </summary>
        private BlockingCollection<VimProtocolEvent> eventQueue = new BlockingCollection<VimProtocolEvent>();
        /// <summary>
        /// Holds the started timers, addressed by message type in every call made on it here.
        /// </summary>
        private readonly VimEpasProtocolTimer timer = new VimEpasProtocolTimer();

        public VimEpasProtocolEventQueue(VimEpasSessionMap sessionMap, VimEpasTerminalInformation epasTerminalInformation, IVimTransportHandler transportHandler)
        {
            this.sessionMap = sessionMap;
            this.epasTerminalInformation = epasTerminalInformation;
            this.transportHandler = transportHandler;
        }

        internal void SetApiListener(IVimApiListener apiListener)
        {
            this.apiListener = apiListener;
        }

        /// <summary>
        /// If a loop thread is alive and Close has not been called, this returns without starting
        /// another. If Close was called, it waits for the old thread to reach its Quit event before
        /// resetting both flags and starting a fresh thread.
        /// </summary>
        internal void Start()
        {
            Thread oldThread = EventQueueThread;
            if (oldThread != null && oldThread.IsAlive)
            {
                if (!closing)
                {
                    logger.Info("{0} thread already executing", GetType().Name);
                    return;
                }
                oldThread.Join();
            }
            closing = false;
            keepRunning = true;
            EventQueueThread = new Thread(new ThreadStart(Run));
            EventQueueThread.Start();
        }

        internal void Run()
        {
            logger.Info("Start {0}", GetType().Name);
            HandleEventLoop();
            // Cleared once the loop has ended, so a later Start finds no thread to check.
            EventQueueThread = null;
            logger.Info("Exit {0}", GetType().Name);
        }

        public void SendRequest(SaleToPOIRequest request, VimProtocolMessageType type, int timeoutInSeconds, ITimeoutListener listener)
        {
            VimProtocolEvent Event = CreateSendEvent(request, type, timeoutInSeconds, listener);
            NotifyEvent(Event);
        }

        public void SendResponse(SaleToPOIResponse response)
        {
            VimProtocolEvent Event = CreateSendEvent(response);
            NotifyEvent(Event);
        }

        public void StartTimer(VimProtocolMessageType type, int timeoutInSeconds, ITimeoutListener listener, string ecrId)
        {
            // A zero or negative timeout, or a missing listener, starts no timer.
            if (timeoutInSeconds <= 0 || listener == null)
            {
                return;
            }
            VimEpasTimerInfo timerInfo = new VimEpasTimerInfo(type, timeoutInSeconds*1000, listener, ecrId);
            // One-shot timer: due after timeoutInSeconds*1000 ms (30 s gives 30000 ms) with an
            // infinite period, so it fires once on a thread-pool thread and calls OnTimeout.
            Timer timer = new Timer(OnTimeout, timerInfo, timeoutInSeconds*1000, Timeout.Infinite);
            this.timer.StartTimer(type, timer, timeoutInSeconds);            
        }

        /// <summary>
        /// Runs on a timer thread and only enqueues a Timeout event, so the timeout itself is
        /// handled on the loop thread in order with other events.
        /// </summary>
        private void OnTimeout(object source)
        {
            try
            {
                VimEpasTimerInfo timerInfo = (VimEpasTimerInfo)source;
                VimProtocolEvent timeoutEvent = CreateTimeoutEvent(timerInfo.Type, timerInfo.Timeout, timerInfo.Listener, timerInfo.EcrId);
                NotifyEvent(timeoutEvent);
            }
            catch (Exception e)
            {
                logger.Error(e, "OnTimeout Exception: ");
            }
        }

        public void StopTimer(VimProtocolMessageType type)
        {
            timer.StopTimer(type);
        }

        public void ResetTimer(VimProtocolMessageType type, int timeoutInSeconds)
        {
            timer.RestartTimer(type, timeoutInSeconds);
        }

        public void CloseTransportConnection()
        {
            transportHandler.CloseConnection();
        }

        public void StartTransportKeepAlive()
        {
            transportHandler.StartTransportKeepAlive();
        }

        public void StopTransportKeepAlive()
        {
            transportHandler.StopTransportKeepAlive();
        }

        internal void StopAllTimers()
        {
            timer.StopAllTimers();
        }

        /// <summary>
        /// Quit is queued behind every event already posted, so those are still handled before the
        /// loop stops.
        /// </summary>
        internal void Close()
        {
            closing = true;
            VimProtocolEvent quitEvent = CreateQuitEvent();
            NotifyEvent(quitEvent);
        }

        internal void NotifyEvent(VimProtocolEvent Event)
        {
            // Null events are dropped without logging.
            if (Event == null)
            {
                return;
            }
            try
            {
                // Add throws if the collection has been marked complete or disposed; that failure
                // is logged and not passed to the caller.
                eventQueue.Add(Event);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to put event in queue:");
            }
        }

        private VimProtocolEvent CreateSendEvent(SaleToPOIRequest request, VimProtocolMessageType messageType, int timeoutInSeconds, ITimeoutListener listener)
        {
            VimProtocolEvent Event = new VimProtocolEvent(VimProtocolEventType.Send);
            // The timeout is only attached when there is a listener. It travels inside the event
            // and is started on the loop thread just before the data is written, with the ecrId
            // taken from the request's SaleID.
            if (listener != null)
            {
                SetProtocolTimeout(Event, messageType, timeoutInSeconds, listener, request.MessageHeader.SaleID);
            }
            Event.Load = ConvertRequestToJson(request);
            return Event;
        }

        private VimProtocolEvent CreateSendEvent(SaleToPOIResponse response)
        {
            // Responses never carry a timeout, so no timer is started when they are sent.
            VimProtocolEvent Event = new VimProtocolEvent(VimProtocolEventType.Send);
            Event.Load = ConvertResponseToJson(response);
            return Event;
        }

        private void SetProtocolTimeout(VimProtocolEvent Event, VimProtocolMessageType messageType, int timeoutInSeconds, ITimeoutListener listener, string ecrId)
        {
            VimProtocolTimeout timeout = new VimProtocolTimeout(messageType, timeoutInSeconds, listener, ecrId);
            Event.Timeout = timeout;
        }

        /// <summary>
        /// Each call builds a new converter and wraps the request in an envelope before turning it
        /// into text.
        /// </summary>
        private string ConvertRequestToJson(SaleToPOIRequest request)
        {
            var envelope = new MessageEnvelope(request);
            return new MessageEnvelopeConverter().ToText(envelope);
        }

        private string ConvertResponseToJson(SaleToPOIResponse response)
        {
            var envelope = new MessageEnvelope(response);
            return new MessageEnvelopeConverter().ToText(envelope);
        }

        private void HandleEventLoop()
        {
            // The outer catch covers failures outside handling, such as Take throwing on a
            // completed or disposed queue, and ends the loop; handler exceptions stay in the inner
            // catch.
            try
            {
                while (keepRunning)
                {
                    VimProtocolEvent Event = WaitForEvent();
                    // An exception from a handler is logged and the loop carries on with the
                    // next event.
                    try
                    {
                        HandleEvent(Event);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Exception while handling event");
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in event loop");
            }
        }

        private VimProtocolEvent CreateQuitEvent()
        {
            return new VimProtocolEvent(VimProtocolEventType.Quit);
        }

        private void HandleEvent(VimProtocolEvent Event)
        {
            if (Event == null)
            {
                return;
            }
            LogEvent(Event);
            // A send starts its timer before the write, so the timeout counts from before the data
            // leaves. A timeout stops the stored timer for its type before telling the listener.
            // Quit only clears the flag, so the loop exits after this iteration.
            switch (Event.Type)
            {
                case VimProtocolEventType.Send:
                    StartTimer(Event.Timeout);
                    SendData(Event);
                    break;
                case VimProtocolEventType.Received:
                    HandleReceivedEvent(Event);
                    break;
                case VimProtocolEventType.Timeout:
                    StopTimer(Event.Timeout);
                    NotifyTimeout(Event.Timeout);
                    break;
                case VimProtocolEventType.Quit:
                    keepRunning = false;
                    break;
                default:
                    break;
            }
        }

        private void HandleReceivedEvent(VimProtocolEvent Event)
        {
            // The load is parsed back into an envelope. An envelope that passes the checks but is
            // neither a request nor a response is ignored.
            MessageEnvelope envelope = ConvertToEnvelope(Event.Load);
            if (!ShouldHandleMessage(envelope, Event))
            {
                return;
            }
            if (envelope.IsRequest())
            {
                HandleReceivedRequest(envelope.SaleToPOIRequest);
            }
            else if (envelope.IsResponse())
            {
                HandleReceivedResponse(envelope.SaleToPOIResponse);
            }
        }

        private void HandleReceivedRequest(SaleToPOIRequest request)
        {
            string ecrId = request.MessageHeader.SaleID;
            // A new handler is built for each message with the session for its SaleID, and this
            // queue is passed in so the handler can reach the sender and timer methods above.
            var requestHandler = new RequestHandler(sessionMap.GetSession(ecrId), this, apiListener);
            requestHandler.Handle(request);
        }

        private void HandleReceivedResponse(SaleToPOIResponse response)
        {
            string ecrId = response.MessageHeader.SaleID;
            // Built the same way as the request path, but it also gets the terminal information.
            var responseHandler = new ResponseHandler(sessionMap.GetSession(ecrId), epasTerminalInformation, this);
            responseHandler.Handle(response);
        }

        /// <summary>
        /// Used to let a login response through while the session is logged out.
        /// </summary>
        private bool IsLoginResponse(MessageEnvelope envelope)
        {
           return envelope.IsResponse() && envelope.SaleToPOIResponse.LoginResponse != null;  
        }

        /// <summary>
        /// The checks run in order. Invalid envelopes are dropped. Event notifications are accepted
        /// before any SaleID lookup, so they need no known session. Messages with an unknown SaleID
        /// are dropped. For a logged-out session, only a response carrying a LoginResponse gets
        /// through. The SaleID check must come before IsLoggedOut, which looks the session up.
        /// </summary>
        private bool ShouldHandleMessage(MessageEnvelope envelope, VimProtocolEvent Event)
        {
            if (!IsEnvelopeValid(envelope))
            {
                logger.Error("TerminalId:{0} Received invalid message from terminal. Message:{1}", GetTerminalId(), BytesUtil.ConvertToLogString(Event.Load));
                return false;
            }
            if (IsEventNotification(envelope))
            {
                return true;
            }
            string ecrId = GetEcrId(envelope);
            if (!IsRecognisedEcrId(ecrId))
            {
                logger.Error("TerminalId:{0} Discarding message from terminal with unknown EcrId:{1}. Message:{2}", GetTerminalId(), ecrId, Event.Load);                
                return false;
            }
            if (IsLoggedOut(ecrId) && !IsLoginResponse(envelope))
            {
                logger.Error("TerminalId:{0} Discarding message from terminal because we are logged out. Message:{1}", GetTerminalId(), Event.Load);
                return false; 
            }
            return true;
        }

        private bool IsRecognisedEcrId(String ecrId)
        {
            return sessionMap.HasEcrId(ecrId);
        }

        /// <summary>
        /// Called only after IsEnvelopeValid; it treats any envelope that is not a request as a
        /// response.
        /// </summary>
        private string GetEcrId(MessageEnvelope envelope)
        {
            if (envelope.IsRequest())
            {
                return envelope.SaleToPOIRequest.MessageHeader.SaleID;
            }
            return envelope.SaleToPOIResponse.MessageHeader.SaleID;
        }

        /// <summary>
        /// Only a request whose class, type and category are Event, Notification and Event counts;
        /// a response never does.
        /// </summary>
        private bool IsEventNotification(MessageEnvelope envelope)
        {
            if (!envelope.IsRequest())
            {
                return false;
            }

            MessageHeader header = envelope.SaleToPOIRequest.MessageHeader;
            return header.MessageClass == MessageClass.Event
                && header.MessageType == MessageType.Notification
                && header.MessageCategory == MessageCategory.Event;
        }

        private bool IsEnvelopeValid(MessageEnvelope envelope)
        {
            return envelope != null && envelope.IsValid();
        }

        private void NotifyTimeout(VimProtocolTimeout timeout)
        {
            // A timeout without a listener is logged by LogEvent and then ends here.
            ITimeoutListener listener = timeout.TimeoutListener;
            if (listener == null)
            {
                return;
            }
            NotifyTimeoutToListenerOnNewThread(listener, timeout.EcrId);
        }

        //Need to notify listener on new thread so we can handle the response received on the terminal link.
        private void NotifyTimeoutToListenerOnNewThread(ITimeoutListener listener, string ecrId)
        {
          // Each timeout gets its own thread, so the listener runs while the loop goes on taking
          // events; the reason carries the ecrId and the current terminal id.
          new Thread(() =>
          {
                TimeoutReason reason = BuildTimeoutReason(ecrId);
                listener.OnTimeout(reason);
            }).Start();            
        }

        private TimeoutReason BuildTimeoutReason(string ecrId)
        {
            return new TimeoutReason.Builder().EcrId(ecrId)
                                              .TerminalId(GetTerminalId())
                                              .Build();
        }

        private void StartTimer(VimProtocolTimeout timeout)
        {
            // A null timeout means the send had no listener, so there is no timer to start.
            if (timeout == null)
            {
                return;
            }
            StartTimer(timeout.MessageType, timeout.TimeoutInSeconds, timeout.TimeoutListener, timeout.EcrId);
        }

        private void StopTimer(VimProtocolTimeout timeout)
        {
            // A null timeout means there is nothing to stop.
            if (timeout == null)
            {
                return;
            }
            StopTimer(timeout.MessageType);
        }

        private VimProtocolEvent CreateTimeoutEvent(VimProtocolMessageType type, int timeoutInSeconds, ITimeoutListener listener, string ecrId)
        {
            VimProtocolEvent Event = new VimProtocolEvent(VimProtocolEventType.Timeout);
            VimProtocolTimeout timeoutEvent = new VimProtocolTimeout(type, timeoutInSeconds, listener, ecrId);
            Event.Timeout = timeoutEvent;
            return Event;
        }

        /// <summary>
        /// Every handled event is logged at Info level with its payload; timeout events with
        /// details also get a Warn line.
        /// </summary>
        private void LogEvent(VimProtocolEvent Event)
        {
            logger.Info("TerminalId:{0} Handle event. Type:{1} Load:{2}", GetTerminalId(), Event.Type, Event.Load);
            if (IsTimeoutEvent(Event))
            {                
                LogTimeoutEvent(Event);
            }
        }

        private bool IsTimeoutEvent(VimProtocolEvent Event)
        {
            // Requires a non-null timeout so LogTimeoutEvent can read its fields.
            return Event.Type == VimProtocolEventType.Timeout && Event.Timeout != null;
        }

        private void LogTimeoutEvent(VimProtocolEvent Event)
        {
            VimProtocolTimeout timeout = Event.Timeout;
            logger.Warn("TerminalId:{0} EcrId:{1} Timeout occurred! Type:{2} Timeout in seconds:{3} Has listener:{4}",
                        GetTerminalId(), timeout.EcrId, timeout.MessageType, timeout.TimeoutInSeconds, timeout.TimeoutListener != null);
        }

        private MessageEnvelope ConvertToEnvelope(string load)
        {
            return new MessageEnvelopeConverter().ToMessage(load);
        }

        /// <summary>
        /// Assumes the session exists; ShouldHandleMessage calls it only after IsRecognisedEcrId
        /// has passed.
        /// </summary>
        private bool IsLoggedOut(string ecrId)
        {
            return sessionMap.GetSession(ecrId).LoggedOut;
        }

        private void SendData(VimProtocolEvent Event)
        {
            // The JSON text is encoded as UTF-8 bytes before it is handed to the transport.
            byte[] data = BytesUtil.ConvertStringToUTF8Bytes(Event.Load);
            transportHandler.SendData(new VimTransportData(data));
        }

        private VimProtocolEvent WaitForEvent()
        {
            // Blocks the loop thread until an event is queued.
            return eventQueue.Take();
        }

        private string GetTerminalId()
        {
            return epasTerminalInformation.GetTerminalId();
        }
    }
}
