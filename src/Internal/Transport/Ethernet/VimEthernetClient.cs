/*
 * Owns one TCP connection and two background threads that route all its work through a blocking
 * event queue. A receive thread reads the socket and queues Receive events, or a ConnectionClosed
 * event on end of stream or error; callers queue Send and Close events. A single event thread
 * takes events in order and performs writes, closes and listener callbacks, so socket writes and
 * listener calls happen only on that thread. SetupConnection connects if needed and starts the
 * threads. After ConnectionClosed, both threads end and their references are cleared, so a later
 * SetupConnection can start new ones.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NLog;

namespace Ixdara.Vim.Internal.Transport.Ethernet
{
	internal class VimEthernetClient
	{
		static readonly Logger logger = LogManager.GetLogger(typeof(VimEthernetClient).ToString());

        private IVimEthernetListener listener;
        private TcpClient tcpClient;
        private readonly IPEndPoint socketAddress;

        /// <summary>
        /// Shared by both threads and every caller. It is never completed, so Take blocks until an
        /// event arrives.
        /// </summary>
        private readonly BlockingCollection<VimEthernetEvent> eventQueue = new BlockingCollection<VimEthernetEvent>();

        private EventQueueThread eventQueueThread;
        private ReceiveBytesThread receiveBytesThread;

        public VimEthernetClient(TcpClient client, IVimEthernetListener listener)
        {
            tcpClient = client;
            this.listener = listener;
            // An accepted client already has a remote endpoint, and that endpoint becomes the
            // address reported to listeners.
            socketAddress = (IPEndPoint) tcpClient.Client.RemoteEndPoint;
        }

        public VimEthernetClient(IPEndPoint socketAddress, IVimEthernetListener listener)
        {
            this.socketAddress = socketAddress;
            this.listener = listener;
        }

		internal void SetListener(IVimEthernetListener listener)
		{
			this.listener = listener;
		}

		/// <summary>
		/// A client built from an accepted TcpClient skips connecting. Returns false only when a
		/// fresh connect fails.
		/// </summary>
		internal bool SetupConnection()
		{
			if (!IsConnected() && !Connect(socketAddress))
			{
				return false;
			}

			CreateThreads();

			return true;
		}

        public IPEndPoint GetSocketAddress()
        {
            return socketAddress;
        }

		internal void CloseConnection()
		{
			// The close is only queued. The socket is closed later on the event thread, after any
			// sends queued before it.
			var Event = new VimEthernetEvent(VimEthernetEventType.Close, null);
			NotifyEvent(Event);
		}

		internal void SendBytes(byte[] bytes)
		{
			// Copied so the caller may reuse or change its array while the write is still queued.
			var bytesCopy = new byte[bytes.Length];
			Array.Copy(bytes, bytesCopy, bytes.Length);

			var Event = new VimEthernetEvent(VimEthernetEventType.Send, bytesCopy);
			NotifyEvent(Event);
		}

		public bool IsConnected()
		{
			// Socket.Connected reflects the last completed operation, so a dropped peer can still
			// read as connected until an I/O call fails.
			return tcpClient != null && tcpClient.Client.Connected;
		}

		private bool Connect(IPEndPoint socketAddress)
		{
			try
			{
				// The new TcpClient is assigned before connecting, so a failed attempt leaves
				// tcpClient set but not connected.
				tcpClient = new TcpClient();
				tcpClient.Connect(socketAddress);
			}
			catch (SocketException e)
			{
				logger.Error(e, "Error creating socket " + socketAddress + ":");
				return false;
			}
			catch (Exception e)
			{
				logger.Error(e, "Error connecting to " + socketAddress + ":");
				return false;
			}

			return true;
		}

		private void CreateThreads()
		{
			if (!IsReadyToCreateThreads())
			{
				return;
			}

			CreateEventQueueThread();
            CreateReceiveBytesThread();
        }

		private bool IsReadyToCreateThreads()
		{
			return tcpClient != null;
		}

		private void CreateEventQueueThread()
		{
            // Each thread is started at most once, until the ConnectionClosed handling clears its
            // reference.
            if (eventQueueThread != null)
		    {
		        return;
		    }
		    eventQueueThread = new EventQueueThread(this);
		    eventQueueThread.Start();
		}

		private void CreateReceiveBytesThread()
		{
			if (receiveBytesThread != null)
			{
				return;
			}
			receiveBytesThread = new ReceiveBytesThread(this);
			receiveBytesThread.Start();
		}

	    private void NotifyEvent(VimEthernetEvent Event)
		{
			if (Event == null)
			{
				return;
			}

			try
			{
				eventQueue.Add(Event);
			}
			catch (Exception e)
			{
				logger.Error(e, "Failed to put event in queue:");
			}
		}

		/* Inner classes */

		internal class EventQueueThread
		{
			private VimEthernetClient Client;
			private Thread EventThread;
			private bool keepRunning = true;

			public EventQueueThread(VimEthernetClient myClient)
			{
				Client = myClient;
			}

			internal void Start()
			{
				EventThread = new Thread(Run);
				EventThread.Start();
			}

			internal void Run()
			{
				logger.Info("Start {0}", "EventQueueThread");
				HandleEventLoop();
				logger.Info("Exit {0}", "EventQueueThread");
			}

			private void HandleEventLoop()
			{
				try
				{
					// Any exception escaping HandleEvent ends the loop and the thread.
					while (keepRunning)
					{
						VimEthernetEvent Event = WaitForEvent();
						HandleEvent(Event);
					}
				}
				catch (Exception e)
				{
					logger.Error(e, "Exception in event loop");
				}
			}

			private void HandleEvent(VimEthernetEvent Event)
			{
				if (Event == null)
				{
					return;
				}
				switch (Event.Type)
				{
					case VimEthernetEventType.Receive:
						if (Client.listener != null)
						{
							Client.listener.ReceivedBytes(Event.Bytes);
						}
						break;
					case VimEthernetEventType.Send:
						// Starts as attempt 1 of the retry count kept by WriteBytes.
						WriteBytes(Event.Bytes, 1);
						break;
					case VimEthernetEventType.Close:
						CloseSocket();
						break;
					// Arrives from the receive thread after the socket ends or fails; it is the
					// only event that sets keepRunning to false.
					case VimEthernetEventType.ConnectionClosed:
						CloseSocket();
						if (Client.listener != null)
						{
							Client.listener.ConnectionClosed();
						}
						// Clearing these references lets SetupConnection create new threads for a
						// reconnect.
						Client.receiveBytesThread = null;
						Client.eventQueueThread = null;
                        keepRunning = false;
						break;
				}
			}

			private void CloseSocket()
			{
				if (Client.tcpClient != null)
				{
					try
					{
						Client.tcpClient.GetStream().Close();
						Client.tcpClient.Close();
					}
					catch (Exception e)
					{
						logger.Error(e, "Failed to close socket: ");
					}
					Client.tcpClient = null;
					logger.Info("Connection closed");
				}
				else
				{
					logger.Warn("Connection already closed");
				}
			}

			private void WriteBytes(byte[] bytes, int attemptCount)
			{
				if (Client.tcpClient != null)
				{
                    try
					{
						Client.tcpClient.GetStream().Write(bytes, 0, bytes.Length);
                        Client.tcpClient.GetStream().Flush();
					}
					catch (System.IO.IOException e)
					{
                        logger.Error(e, "Failed to write to socket output stream:");

                        if (Client.listener != null)
                        {
                            Client.listener.SendBytesFailed(bytes,
                                                            "Failed to write bytes (length:" + bytes.Length +
                                                            ") to socket. " + attemptCount +
                                                            ". attempt. Message:" + e.Message);
                        }
                        // Retries while the count is at most 3, so a write is tried up to four
                        // times, and each failure is reported through SendBytesFailed. Only
                        // IOException is retried.
                        if (attemptCount <= 3)
                        {
                            WriteBytes(bytes, attemptCount + 1);
                        }
					}
				}
				else
				{
					logger.Warn("Connection closed: " +
					            "Failed to write bytes " + "(length:" + bytes.Length + ") " + "to socket.");
				}
			}

			private VimEthernetEvent WaitForEvent()
			{
				return Client.eventQueue.Take();
			}
		}

		internal class ReceiveBytesThread
		{
			/// <summary>
			/// Bytes per socket read; a larger message arrives over several Receive events.
			/// </summary>
			private const int BUFFER_SIZE = 9000;

			private byte[] receivedBytes = new byte[BUFFER_SIZE];
			private int receivedLength;
			private bool keepRunning = true;

			private Thread ReceiveThread;

			private VimEthernetClient Client;

			public ReceiveBytesThread(VimEthernetClient myClient)
			{
				Client = myClient;
			}

			public void Start()
			{
				ReceiveThread = new Thread(Run);
				ReceiveThread.Start();
			}

			public void Run()
			{
				logger.Debug("Start {0}", "ReceiveBytesThread");
				ListeningLoop();
				logger.Debug("Exit {0}", "ReceiveBytesThread");
			}

			public ReceiveBytesThread()
			{
			}

			private void ListeningLoop()
			{
				while (keepRunning)
				{
					var Event = WaitForInputAndGenerateEvent();
					Client.NotifyEvent(Event);
					// The ConnectionClosed event is queued before this loop stops, so the event
					// thread learns of the closure.
					if (Event.Type == VimEthernetEventType.ConnectionClosed)
					{
						keepRunning = false;
					}
				}
			}

			private VimEthernetEvent WaitForInputAndGenerateEvent()
			{
				try
				{
					// Blocks until data arrives; a zero-byte read means the peer closed its side.
					receivedLength = Client.tcpClient.GetStream().Read(receivedBytes, 0, receivedBytes.Length);
					if (receivedLength == 0)
					{
						logger.Info("End of socket input stream reached.");
						return CreateConnectionClosedEvent();
					}
					return CreateReadEvent(receivedBytes, receivedLength);
				}
				catch (Exception e)
				{
					logger.Error(e, "Unable to read from socket input stream: ");
					return CreateConnectionClosedEvent();
				}
			}

			private VimEthernetEvent CreateReadEvent(byte[] receivedBytes, int receivedLength)
			{
				// The read buffer is reused across reads, so each event gets its own exact-length
				// copy.
				var bytes = new byte[receivedLength];
				Array.Copy(receivedBytes, bytes, receivedLength);
				return new VimEthernetEvent(VimEthernetEventType.Receive, bytes);
			}

			private VimEthernetEvent CreateConnectionClosedEvent()
			{
				return new VimEthernetEvent(VimEthernetEventType.ConnectionClosed, null);
			}
		}
	}

}
