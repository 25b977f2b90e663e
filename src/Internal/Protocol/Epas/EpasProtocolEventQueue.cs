/*
 * Runs all EPAS protocol work on one background thread. Outgoing requests and responses become
 * JSON envelope text and are queued as Send events, timer expiries are queued as Timeout events, a
 * Quit event ends the loop, and Received events are parsed, filtered by ECR session state and
 * passed to request or response handlers. Callers on any thread only add events to the blocking
 * queue, and the loop thread alone takes them. On a send the loop starts the per-message-type
 * timer before writing bytes to the transport; on a timeout it stops that timer and notifies the
 * listener on a separate thread. Start must run before queued events are processed, and Close ends
 * the loop only after the events queued ahead of Quit.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Creators;
using Ixdara.Vim.Internal.Protocol.Epas.Handlers;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    class EpasProtocolEventQueue : IEpasProtocolSender
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasProtocolEventQueue).ToString());

        /// <summary>
        /// Unbounded producer/consumer queue shared by every caller thread and the single loop
        /// thread; Take blocks the loop until an event arrives.
        /// </summary>
        private readonly BlockingCollection<ProtocolEvent> eventQueue = new BlockingCollection<ProtocolEvent>();
        /// <summary>
        /// Null until Start, and set back to null by the loop thread when it exits, so a later
        /// Start creates a fresh thread.
        /// </summary>
        private Thread eventQueueThread = null;
        private readonly EpasSessionMap sessionMap;
        private readonly EpasTerminalInformation epasTerminalInformation;
        private readonly ITransportHandler transportHandler;
        /// <summary>
        /// Holds at most one running timer per protocol message type; every expiry comes back
        /// through OnTimeout.
        /// </summary>
        private readonly EpasProtocolTimer timer = new EpasProtocolTimer();
        /// <summary>
        /// Handed to each RequestHandler; it stays null until SetApiListener is called.
        /// </summary>
        private IVimApiListener apiListener;
        /// <summary>
        /// Cleared only when a Quit event is handled; Start sets it back to true before creating a
        /// new thread.
        /// </summary>
        private bool keepRunning = true;

        public EpasProtocolEventQueue(EpasSessionMap sessionMap, EpasTerminalInformation epasTerminalInformation, ITransportHandler transportHandler)
        {
            this.sessionMap = sessionMap;
            this.epasTerminalInformation = epasTerminalInformation;
            this.transportHandler = transportHandler;
        }
        internal void SetApiListener(IVimApiListener apiListener)
        {
            this.apiListener = apiListener;
        }

        internal void Start()
        {
            // A repeated Start while the loop thread is alive does nothing, so repeated calls
            // don't create a second consumer.
            if (eventQueueThread != null && eventQueueThread.IsAlive)
            {
                logger.Info("EpasProtocolEventQueue thread already executing");
                return;
            }

            // Must be reset because a previous Quit left it false, and the new thread's loop would
            // otherwise exit before taking any event.
            keepRunning = true;

            eventQueueThread = new Thread(RunThread);
            eventQueueThread.Start();
        }

        /// <summary>
        /// The JSON conversion happens on the caller's thread; the timer start and the transport
        /// write happen later on the loop thread.
        /// </summary>
        public void SendRequest(SaleToPOIRequest request, ProtocolMessageType type, int timeoutInSeconds, ITimeoutListener listener)
        {
            var evnt = CreateSendEvent(request, type, timeoutInSeconds, listener);
            NotifyEvent(evnt);
        }

        public void SendResponse(SaleToPOIResponse response)
        {
            var evnt = CreateSendEvent(response);
            NotifyEvent(evnt);
        }

        /// <summary>
        /// Seconds are converted to milliseconds, so 30 becomes a 30000 ms one-shot timer. A
        /// non-positive timeout or a missing listener starts no timer at all.
        /// </summary>
        public void StartTimer(ProtocolMessageType type, int timeoutInSeconds, ITimeoutListener listener, string ecrId)
        {
            if (timeoutInSeconds <= 0 || listener == null)
            {
                return;
            }

            var timerInfo = new EpasTimerInfo(type, (timeoutInSeconds * 1000), listener, ecrId);
            timer.StartTimer(OnTimeout, timerInfo);
        }

        /// <summary>
        /// Timer callback running on a timer thread. It only turns the expired EpasTimerInfo into a
        /// Timeout event, so stopping the timer and dispatching the listener happen on the loop
        /// thread. Exceptions are logged here because nothing above a timer callback would catch
        /// them.
        /// </summary>
        internal void OnTimeout(object source)
        {
            try
            {
                var timerInfo = (EpasTimerInfo) source;

                var timeoutEvent = CreateTimeoutEvent(timerInfo.Type, timerInfo.Timeout, timerInfo.Listener, timerInfo.EcrId);
                NotifyEvent(timeoutEvent);
            } catch (Exception e)
            {
                logger.Error(e, "OnTimeout Exception: ");
            }
        }

        private ProtocolEvent CreateTimeoutEvent(ProtocolMessageType type, int timeoutInSeconds, ITimeoutListener listener, string ecrId)
        {
            var evnt = new ProtocolEvent(ProtocolEventType.Timeout);

            var timeout = new ProtocolTimeout(type, timeoutInSeconds, listener, ecrId);
            evnt.Timeout = timeout;

            return evnt;
        }

        /// <summary>
        /// Disposes and removes the timer for this type; a type with no running timer is ignored.
        /// </summary>
        public void StopTimer(ProtocolMessageType type)
        {
            timer.StopTimer(type);
        }

        /// <summary>
        /// Changes only the due time of the existing timer for this type and keeps its listener. If
        /// no timer of that type is running, it only logs a warning.
        /// </summary>
        public void ResetTimer(ProtocolMessageType type, int timeoutInSeconds)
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
        /// Quit is queued behind any pending events, so those are still handled before the loop
        /// ends; timers and the transport connection are not touched here.
        /// </summary>
        internal void Close()
        {
            var quitEvent = CreateQuitEvent();
            NotifyEvent(quitEvent);
        }

        private ProtocolEvent CreateQuitEvent()
        {
            return new ProtocolEvent(ProtocolEventType.Quit);
        }

        /// <summary>
        /// A timeout is attached only when a listener is given, and then the request header's
        /// SaleID becomes the ECR id reported on timeout.
        /// </summary>
        private ProtocolEvent CreateSendEvent(SaleToPOIRequest request, ProtocolMessageType messageType, int timeoutInSeconds, ITimeoutListener listener)
        {
            var evnt = new ProtocolEvent(ProtocolEventType.Send);

            if (listener != null)
            {
                SetProtocolTimeout(evnt, messageType, timeoutInSeconds, listener, request.MessageHeader.SaleID);
            }

            evnt.Load = ConvertRequestToJson(request);

            return evnt;
        }

        /// <summary>
        /// Responses never carry a timeout, so sending one starts no timer.
        /// </summary>
        private ProtocolEvent CreateSendEvent(SaleToPOIResponse response)
        {
            var evnt = new ProtocolEvent(ProtocolEventType.Send);
            evnt.Load = ConvertResponseToJson(response);
            return evnt;
        }

        private void SetProtocolTimeout(ProtocolEvent evnt, ProtocolMessageType messageType, int timeoutInSeconds, ITimeoutListener listener, string ecrId)
        {
            var timeout = new ProtocolTimeout(messageType, timeoutInSeconds, listener, ecrId);
            evnt.Timeout = timeout;
        }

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


        /// <summary>
        /// Thread entry point. It returns only when the loop ends, then clears eventQueueThread so
        /// a later Start sees no running thread.
        /// </summary>
        private void RunThread()
        {
            logger.Info("Start EpasProtocolEventQueue");

            HandleEventLoop();

            eventQueueThread = null;

            logger.Info("Exit EpasProtocolEventQueue");
        }

        private void HandleEventLoop()
        {
            // Events queued while no thread was running, including any left behind a previous
            // Quit, are dropped rather than replayed.
            if (eventQueue.Count > 0)
            {
                logger.Warn("Clearing event queue on start. Events cleared: {0}", eventQueue.Count);
                while (eventQueue.TryTake(out var item))
                {
                    // Discard and continue
                }
            }

            // An exception while handling one event is logged and the loop goes on with the next
            // event; only a failure while waiting for events ends the loop and the thread.
            try
            {
                while (keepRunning)
                {
                    var evnt = WaitForEvent();
                    try
                    {
                        HandleEvent(evnt);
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

        /// <summary>
        /// Entry point for every producer. Null events are ignored, and a failed Add is logged
        /// instead of thrown, so callers such as the timer callback carry on.
        /// </summary>
        internal void NotifyEvent(ProtocolEvent evnt)
        {
            if (evnt == null)
            {
                return;
            }

            try
            {
                eventQueue.Add(evnt);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to put event in queue:");
            }
        }

        private ProtocolEvent WaitForEvent()
        {
            return eventQueue.Take();
        }
        
        private void HandleEvent(ProtocolEvent evnt)
        {
            if (evnt == null)
            {
                return;
            }

            LogEvent(evnt);

            switch (evnt.Type)
            {
                case ProtocolEventType.Send:
                    // The timer is started before the write. If SendData then throws, the loop
                    // logs the exception, but the timer is already running and the listener still
                    // gets its timeout.
                    StartTimer(evnt.Timeout);
                    SendData(evnt);
                    break;

                case ProtocolEventType.Received:
                    HandleReceivedEvent(evnt);
                    break;

                case ProtocolEventType.Timeout:
                    // Disposes the expired one-shot timer and removes its map entry before the
                    // listener is notified.
                    StopTimer(evnt.Timeout);
                    NotifyTimeout(evnt.Timeout);
                    break;

                case ProtocolEventType.Quit:
                    // The loop checks this flag only after the current event, so the thread exits
                    // right after handling Quit.
                    keepRunning = false;
                    break;
            }
        }

        private void LogEvent(ProtocolEvent evnt)
        {
            logger.Info("TerminalId:{0} Handle event. Type:{1} Load:{2}", GetTerminalId(), evnt.Type, evnt.Load);
            if (IsTimeoutEvent(evnt))
            {
                LogTimeoutEvent(evnt);
            }
        }

        private bool IsTimeoutEvent(ProtocolEvent evnt)
        {
            return evnt.Type == ProtocolEventType.Timeout && evnt.Timeout != null;
        }

        private void LogTimeoutEvent(ProtocolEvent evnt)
        {
            var timeout = evnt.Timeout;
            logger.Warn("TerminalId:{0} EcrId:{1} Timeout occurred! Type:{2} Timeout in seconds:{3} Has listener:{4}", GetTerminalId(), timeout.EcrId, timeout.MessageType, timeout.TimeoutInSeconds, timeout.TimeoutListener != null);
        }

        private void StartTimer(ProtocolTimeout timeout)
        {
            if (timeout == null)
            {
                return;
            }
            StartTimer(timeout.MessageType, timeout.TimeoutInSeconds, timeout.TimeoutListener, timeout.EcrId);
        }

        private void StopTimer(ProtocolTimeout timeout)
        {
            if (timeout == null)
            {
                return;
            }

            StopTimer(timeout.MessageType);
        }

        /// <summary>
        /// A timeout without a listener ends here, after it has been logged.
        /// </summary>
        private void NotifyTimeout(ProtocolTimeout timeout)
        {
            var listener = timeout.TimeoutListener;
            if (listener == null)
            {
                return;
            }

            NotifyTimeoutToListenerOnNewThread(listener, timeout.EcrId);
        }

        /// <summary>
        /// The listener runs on its own thread, so listener code can't stall event processing.
        /// </summary>
        private void NotifyTimeoutToListenerOnNewThread(ITimeoutListener listener, string ecrId)
        {
            new Thread(() =>
            {
                var reason = BuildTimeoutReason(ecrId);
                listener.OnTimeout(reason);
            }).Start();
        }

        /// <summary>
        /// The reason carries the ECR id of the timed-out message and the current terminal id.
        /// </summary>
        private TimeoutReason BuildTimeoutReason(string ecrId)
        {
            return new TimeoutReason.Builder()
                       .EcrId(ecrId)
                       .TerminalId(GetTerminalId())
                       .Build();
        }

        /// <summary>
        /// Load holds the JSON text, which is written to the transport as UTF-8 bytes.
        /// </summary>
        private void SendData(ProtocolEvent evnt)
        {
            var bytes = evnt.Load.ConvertStringToUTF8Bytes();
            transportHandler.SendData(new TransportData(bytes));
        }

        /// <summary>
        /// A valid envelope that is neither a request nor a response is dropped silently after
        /// filtering.
        /// </summary>
        private void HandleReceivedEvent(ProtocolEvent evnt)
        {
            var envelope = ConvertToEnvelope(evnt.Load);
            if (!ShouldHandleMessage(envelope, evnt))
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

        private MessageEnvelope ConvertToEnvelope(string load)
        {
            return new MessageEnvelopeConverter().ToMessage(load);
        }

        /// <summary>
        /// A new handler is built for each message, using the session for the header's SaleID. The
        /// queue itself is passed as the sender so the handler can send through it.
        /// </summary>
        private void HandleReceivedRequest(SaleToPOIRequest request)
        {
            var ecrId = request.MessageHeader.SaleID;
            new RequestHandler(sessionMap.GetSession(ecrId), this, apiListener).Handle(request);
        }

        private void HandleReceivedResponse(SaleToPOIResponse response)
        {
            var ecrId = response.MessageHeader.SaleID;
            new ResponseHandler(sessionMap.GetSession(ecrId), epasTerminalInformation, this).Handle(response);
        }

        /// <summary>
        /// The checks run in a fixed order. Invalid envelopes are rejected first, and event
        /// notifications skip the ECR checks entirely. Any other message needs a known SaleID, and
        /// for a logged-out ECR only a login response or a display request passes, so its login
        /// response goes through while any other response is discarded.
        /// </summary>
        private bool ShouldHandleMessage(MessageEnvelope envelope, ProtocolEvent evnt)
        {
            if (!IsEnvelopeValid(envelope))
            {
                logger.Error("TerminalId:{0} Received invalid message from terminal. Message:{1}", GetTerminalId(), evnt.Load.ConvertToLogString());
                return false;
            }

            if (IsEventNotification(envelope))
            {
                return true;
            }

            var ecrId = GetEcrId(envelope);
            if (!IsRecognisedEcrId(ecrId))
            {
                logger.Error("TerminalId:{0} Discarding message from terminal with unknown EcrId:{1}. Message:{2}", GetTerminalId(), ecrId, evnt.Load);
                return false;
            }

            // GetSession is reached only after HasEcrId has accepted this id.
            if (IsLoggedOut(ecrId) && !IsLoginResponse(envelope) && !IsDisplayRequest(envelope))
            {
                logger.Error("TerminalId:{0} Discarding message from terminal because ECR '{1}' is logged out. Message:{2}", GetTerminalId(), ecrId, evnt.Load);
                return false;
            }

            return true;
        }

        private bool IsEnvelopeValid(MessageEnvelope envelope)
        {
            return envelope != null && envelope.IsValid();
        }

        private bool IsEventNotification(MessageEnvelope envelope)
        {
            if (!envelope.IsRequest())
            {
                return false;
            }

            return envelope.SaleToPOIRequest.MessageHeader.MessageCategory == Json.TransportObjects.Common.MessageCategory.Event;
        }

        private string GetEcrId(MessageEnvelope envelope)
        {
            if (envelope.IsRequest())
            {
                return envelope.SaleToPOIRequest.MessageHeader.SaleID;
            }
            return envelope.SaleToPOIResponse.MessageHeader.SaleID;
        }

        private bool IsRecognisedEcrId(string ecrId)
        {
            return sessionMap.HasEcrId(ecrId);
        }

        private bool IsLoggedOut(string ecrId)
        {
            return sessionMap.GetSession(ecrId).LoggedOut;
        }

        private bool IsLoginResponse(MessageEnvelope envelope)
        {
            return envelope.IsResponse() && envelope.SaleToPOIResponse.LoginResponse != null;
        }

        private bool IsDisplayRequest(MessageEnvelope envelope)
        {
            return envelope.IsRequest() && envelope.SaleToPOIRequest.DisplayRequest != null;
        }

        private string GetTerminalId()
        {
            return epasTerminalInformation.GetTerminalId();
        }
    }
}
