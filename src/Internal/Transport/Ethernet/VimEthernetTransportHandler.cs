/*
 * Adapts a VimEthernetClient to the transport handler interface. It relays the client's callbacks
 * to a transport connection listener as VimTransportData tagged TCP, with the remote endpoint as
 * source. The constructor decides who initiates the connection: a given endpoint means this side
 * connects on demand when sending, while an accepted TcpClient or no argument means it waits for
 * the terminal. Subclasses hook in through the virtual Initialise, ReceivedBytes and keep-alive
 * methods. Handover moves a live client from one handler to another.
 */
using System.Net;
using System.Net.Sockets;
using NLog;
using Ixdara.Vim.Api;

namespace Ixdara.Vim.Internal.Transport.Ethernet
{
	internal class VimEthernetTransportHandler : IVimTransportHandler, IVimEthernetListener
	{
		static readonly Logger logger = LogManager.GetLogger(typeof(VimEthernetTransportHandler).ToString());

        protected IVimTransportConnectionListener transportConnectionListener;

        protected VimEthernetClient client;
        /// <summary>
        /// Fixed per constructor: an endpoint gives EcrInitiated, while an accepted TcpClient or no
        /// argument gives TerminalInitiated.
        /// </summary>
        protected readonly TerminalInformation.ConnectionInitiationType connectionInitiationType;

        internal VimEthernetTransportHandler()
        {
            connectionInitiationType = TerminalInformation.ConnectionInitiationType.TerminalInitiated;
        }

        internal VimEthernetTransportHandler(TcpClient tcpClient)
        {
            connectionInitiationType = TerminalInformation.ConnectionInitiationType.TerminalInitiated;
            client = new VimEthernetClient(tcpClient, this);
        }

        internal VimEthernetTransportHandler(IPEndPoint socketAddress)
        {
            connectionInitiationType = TerminalInformation.ConnectionInitiationType.EcrInitiated;
            client = new VimEthernetClient(socketAddress, this);
        }

		public virtual void Initialise() {}

        public virtual void UnInitialise()
        {
            transportConnectionListener = null;
            client = null;
        }

        public virtual bool OpenConnection()
		{
            var connected = client.SetupConnection();
            if (connected)
            {
                // Initialise is virtual, so a subclass starts its own setup only once a connection
                // exists.
                Initialise();    
            }
			return connected;
		}

        public virtual void CloseConnection()
        {
            client.CloseConnection();
        }

        public virtual void StartTransportKeepAlive() {}

        public virtual void StopTransportKeepAlive() {}

        public void SetTransportConnectionListener(IVimTransportConnectionListener listener)
        {
            transportConnectionListener = listener;
        }

        public virtual void SendData(VimTransportData data)
        {
            if (data?.Bytes == null)
            {
                logger.Error("Ignoring send without data");
                return;
            }

            // A send while disconnected connects first only when this side initiates; otherwise
            // the data is dropped without a log.
            if (!ConnectIfAppropriate())
            {
                return;
            }

            client?.SendBytes(data.Bytes);
        }

        private bool ConnectIfAppropriate()
        {
            if (client.IsConnected())
            {
                return true;
            }

            if (connectionInitiationType == TerminalInformation.ConnectionInitiationType.EcrInitiated)
            {
                if (!OpenConnection())
                {
                    logger.Error("Connect failed!");
                    if (transportConnectionListener == null)
                    {
                        logger.Error("transportConnectionListener missing!");
                        return false;
                    }
                    // The failure is reported to the listener, and the data is discarded rather
                    // than queued.
                    transportConnectionListener.OnConnectFailed();
                    return false;
                }

                // Increments the count on VimTerminalConnected after each successful on-demand
                // connect.
                TerminalIdentification.Protocol.VimTerminalConnected.IncreaseCount();
                return true;
            }
            return false;
        }

        public virtual void Handover(IVimTransportHandler oldTransportHandler)
		{
			if (oldTransportHandler is VimEthernetTransportHandler)
			{
                if (client != null)
                {
                    // The listener is removed before closing, so the close events of this
                    // handler's current client do not reach it.
                    client.SetListener(null);
                    client.CloseConnection();
                }
                // The old handler's client must be taken before its UnInitialise, which clears
                // that reference.
                client = ((VimEthernetTransportHandler)oldTransportHandler).EthernetClient;
                // The client's Receive and ConnectionClosed callbacks now reach this handler.
                client.SetListener(this);
			}

            oldTransportHandler.UnInitialise();
            // Also runs for non-Ethernet predecessors, in which case this handler keeps its own
            // client.
            Initialise();
		}

        public VimTransportConnectionInfo GetTransportConnectionInfo()
        {
            // Reports the remote endpoint, either the one given or the accepted client's, with
            // type TCP.
            var transportConnectionInfo = new VimTransportConnectionInfo.Builder().Type(VimTransportType.TCP)
                                                                                  .SocketAddress(client.GetSocketAddress())
                                                                                  .Build();
            return transportConnectionInfo;
        }

	    /* TransportConnectionListener */

		public virtual void ReceivedBytes(byte[] bytes)
		{
            // Without a listener, received data is dropped.
            if (transportConnectionListener == null)
			{
			    return;
			}
            VimTransportData data = CreateData(bytes);
            transportConnectionListener.OnDataReceived(data);
        }

		public virtual void ConnectionClosed()
		{
			logger.Info("VimEthernetTransportHandler connectionClosed");
            if (transportConnectionListener == null)
			{
			    return;
			}
            transportConnectionListener.OnConnectionClosed();
		}

		/// <summary>
		/// Called from the client's event thread once per failed write attempt.
		/// </summary>
		public void SendBytesFailed(byte[] bytes, string reason)
		{
            if (transportConnectionListener == null)
			{
			    return;
			}
            VimTransportData data = CreateData(bytes);
            transportConnectionListener.OnSendFailed(data, reason);
        }

		public VimEthernetClient EthernetClient
		{
			get { return client; }
		}

		/* Internals */

        private VimTransportData CreateData(byte[] bytes)
        {
            var data = new VimTransportData(bytes)
                           {
                               Source = GetSource(client),
                               Type = VimTransportType.TCP
                           };

            return data;
        }

        private string GetSource(VimEthernetClient client)
        {
            // Null when the client has no endpoint, which gives a null Source.
            return client.GetSocketAddress()?.ToString();
        }
	}

}
