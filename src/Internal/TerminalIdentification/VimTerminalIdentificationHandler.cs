/*
 * Runs one identification session on a dedicated thread. It registers itself as the transport's
 * connection listener and as the protocol's terminator, and every callback, Terminate included,
 * only enqueues an event. The thread opens the connection, then takes events from the queue one at
 * a time, so protocol handling runs serially on it. Received data goes to the protocol, a closed
 * connection or failed send is reported and ends the loop, and a terminate event ends it directly.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using NLog;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.ConnectionServer;
using Ixdara.Vim.Internal.Protocol;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol;
using Ixdara.Vim.Internal.TerminalIdentification.Transport;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.TerminalIdentification
{
    internal class VimTerminalIdentificationHandler : IVimTransportConnectionListener, IVimProcessTerminator
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(VimTerminalIdentificationHandler).ToString());

        private VimTerminalIdentificationProtocol protocol;

        private Thread VimTerminalIdentificationHandlerThread;
        /// <summary>
        /// Unbounded queue filled from transport callbacks and Terminate, and drained only by the
        /// loop thread.
        /// </summary>
        private BlockingCollection<VimTIPEvent> eventQueue = new BlockingCollection<VimTIPEvent>();

        /// <summary>
        /// Cleared only inside HandleEvent on the loop thread, so the loop ends right after the
        /// event that clears it; events queued later are never taken.
        /// </summary>
        private bool keepRunning = true;

        internal VimTerminalIdentificationHandler(IVimTransportHandler transportHandler, IVimConnectionListener terminalConnectionListener)
        {
            protocol = new VimTerminalIdentificationProtocol(this, transportHandler, terminalConnectionListener);
            transportHandler.SetTransportConnectionListener(this);
        }

        public void Start()
        {
            VimTerminalIdentificationHandlerThread = new Thread(Run);
            VimTerminalIdentificationHandlerThread.Start();
        }

        public void Run()
        {
            logger.Info("Start {0}", GetType().Name);

            // The connection opens before the loop starts; data arriving in between waits in the
            // queue.
            StartListeningForRequest();
            HandleEventLoop();

            logger.Info("Exit {0}", GetType().Name);
        }

        private void StartListeningForRequest()
        {
            protocol.StartListeningForRequest();
        }

        public void OnConnectFailed()
        {
            logger.Error("VimTerminalIdentificationHandler onConnectFailed!");
        }

        public void OnDataReceived(VimTransportData data)
        {
            VimTIPEvent tipEvent = CreateReceivedEvent(data);
            NotifyEvent(tipEvent);
        }

        public void OnConnectionClosed()
        {
            VimTIPEvent tipEvent = CreateConnectionClosedEvent();
            NotifyEvent(tipEvent);
        }

        /// <summary>
        /// A failed send is treated as a closed connection and ends the session; the data and
        /// reason are not used.
        /// </summary>
        public void OnSendFailed(VimTransportData data, string reason)
        {
            VimTIPEvent tipEvent = CreateConnectionClosedEvent();
            NotifyEvent(tipEvent);
        }

        private void HandleEventLoop()
        {
            try
            {
                while (keepRunning)
                {
                    // Take blocks until an event is available.
                    VimTIPEvent tipEvent = WaitForEvent();
                    HandleEvent(tipEvent);
                }
            }
            catch (Exception e)
            {
                // Any exception from handling ends the loop and with it the thread.
                logger.Error(e, "Exception in event loop");
            }
        }

        private VimTIPEvent WaitForEvent()
        {
            return eventQueue.Take();
        }

        private void HandleEvent(VimTIPEvent tipEvent)
        {
            if (tipEvent == null)
            {
                return;
            }

            LogEvent(tipEvent);

            // Any type not listed falls through and the loop continues.
            switch (tipEvent.Type)
            {
                case VimTIPEventType.Received:
                    HandleReceivedEvent(tipEvent);
                    break;
                case VimTIPEventType.ConnectionClosed:
                    HandleConnectionClosedEvent(tipEvent);
                    // The session ends once the protocol has logged the closure.
                    ExitEventLoop();
                    break;
                case VimTIPEventType.Terminate:
                    ExitEventLoop();
                    break;
            }
        }

        private void LogEvent(VimTIPEvent tipEvent)
        {
            string load = BytesUtil.ConvertUTF8BytesToString(tipEvent.Data?.Bytes);
            logger.Debug("Handle event. Type:{0} Load:{1}", tipEvent.Type, load);
        }

        private void ExitEventLoop()
        {
            keepRunning = false;
        }

        private void HandleConnectionClosedEvent(VimTIPEvent Event)
        {
            protocol.HandleConnectionClosed();
        }

        private void HandleReceivedEvent(VimTIPEvent Event)
        {
            protocol.HandleTerminalIdentificationMessage(Event.Data);
        }

        private VimTIPEvent CreateReceivedEvent(VimTransportData data)
        {
            return new VimTIPEvent(VimTIPEventType.Received, data);
        }

        private VimTIPEvent CreateConnectionClosedEvent()
        {
            return new VimTIPEvent(VimTIPEventType.ConnectionClosed, null);
        }

        private VimTIPEvent CreateTerminateEvent()
        {
            return new VimTIPEvent(VimTIPEventType.Terminate, null);
        }

        private void NotifyEvent(VimTIPEvent Event)
        {
            if (Event == null)
            {
                return;
            }

            // If the queue refuses the event, the failure is logged and the event is lost, so the
            // loop never sees it.
            try
            {
                eventQueue.Add(Event);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to put event in queue:");
            }
        }

        /// <summary>
        /// Queued rather than stopping directly. When the protocol calls this while handling a
        /// message, the loop first finishes that event and any events queued earlier, then exits.
        /// </summary>
        public void Terminate()
        {
            VimTIPEvent tipEvent = CreateTerminateEvent();
            NotifyEvent(tipEvent);
        }
    }

    /// <summary>
    /// Pairs an event type with its transport data, which is null for the closed and terminate
    /// events created here.
    /// </summary>
    internal class VimTIPEvent
    {
        private readonly VimTIPEventType type;
        private readonly VimTransportData data;

        public VimTIPEventType Type => type;

        public VimTransportData Data => data;

        public VimTIPEvent(VimTIPEventType type, VimTransportData data)
        {
            this.type = type;
            this.data = data;
        }

        /// <summary>
        /// True for the two types that end the event loop.
        /// </summary>
        public bool IsTerminating()
        {
            return type == VimTIPEventType.ConnectionClosed || type == VimTIPEventType.Terminate;
        }
    }
}
