/*
 * Base transport handler over one EthernetClient: it passes bytes down unchanged and forwards
 * client events up to the ITransportConnectionListener. The constructor used records whether the
 * ECR or the terminal opened the connection, and that choice governs sending. When disconnected,
 * only an ECR-initiated handler reconnects by itself, reporting OnConnectFailed if it cannot.
 * Handover moves a live client from another handler into this one, and the virtual hooks let
 * subclasses add framing and keep-alive behaviour.
 */
using NLog;
using System;
using Ixdara.Vim.Api.TerminalInformation;

namespace Ixdara.Vim.Internal.Transport.Ethernet
{
    using System.Net;
    using System.Net.Sockets;

    internal class EthernetTransportHandler : ITransportHandler, IEthernetListener
    {
        private static readonly Logger logger =
            LogManager.GetLogger(typeof(EthernetTransportHandler).ToString());

        /// <summary>
        /// Null until SetTransportConnectionListener is called and again after UnInitialise; each
        /// use checks for null.
        /// </summary>
        protected ITransportConnectionListener transportConnectionListener;
        protected EthernetClient client;
        protected readonly ConnectionInitiationType connectionInitiationType;

        /// <summary>
        /// Creates no client. Without a later Handover, OpenConnection reports false and SendData
        /// and IsConnected do nothing or report false.
        /// </summary>
        internal EthernetTransportHandler()
        {
            connectionInitiationType = ConnectionInitiationType.TerminalInitiated;
        }

        /// <summary>
        /// Called as a result of terminal initiated connection
        /// </summary>
        internal EthernetTransportHandler(TcpClient tcpClient)
        {
            connectionInitiationType = ConnectionInitiationType.TerminalInitiated;
            client = new EthernetClient(tcpClient, this);
        }

        /// <summary>
        /// Called when ECR initiates connection 
        /// </summary>
        internal EthernetTransportHandler(IPEndPoint socketAddress)
        {
            connectionInitiationType = ConnectionInitiationType.EcrInitiated;
            client = new EthernetClient(socketAddress, this);
        }

        public virtual void Initialise()
        {
        }

        public virtual void UnInitialise()
        {
            // Only drops the references without closing the client, so a client already taken over
            // by another handler through Handover keeps running.
            transportConnectionListener = null;
            client = null;
        }

        public virtual bool OpenConnection()
        {
            bool ret = false;
            // SetupConnection both connects if needed and starts the receive thread. Initialise
            // runs only after both succeed.
            if (client?.SetupConnection() == true)
            {
                ret = true;
                Initialise();
            }

            return ret;
        }

        public virtual void CloseConnection()
        {
            client?.CloseConnection();
        }

        public virtual bool IsConnected()
        {
            return client?.IsConnected() == true;
        }

        public virtual void StartTransportKeepAlive()
        {
        }

        public virtual void StopTransportKeepAlive()
        {
        }

        public void SetTransportConnectionListener(ITransportConnectionListener listener)
        {
            transportConnectionListener = listener;
        }

        public virtual void SendData(TransportData data)
        {
            if (data?.Bytes == null)
            {
                logger.Error("Ignoring send without data");
                return;
            }

            if (!ConnectIfAppropriate())
            {
                logger.Error("Not connected: Discarding sending of data");
                return;
            }

            if (client == null)
            {
                logger.Error("Client is null: Discarding sending of data");
                return;
            }

            client.SendBytes(data);
        }

        /// <summary>
        /// Returns true if connection exists or if connection was successfully created
        /// </summary>
        private bool ConnectIfAppropriate()
        {
            if (IsConnected())
            {
                return true;
            }

            // A terminal-initiated connection cannot be reopened from here, so the send is dropped
            // without notifying the listener.
            if (connectionInitiationType != ConnectionInitiationType.EcrInitiated)
            {
                return false;
            }

            // OpenConnection also runs Initialise, so in EpasTransportHandler a reconnect restarts
            // keep-alive.
            if (OpenConnection())
            {
                logger.Info("Connect success");
                return true;
            }

            logger.Error("Connect failed!");
            if (transportConnectionListener != null)
            {
                transportConnectionListener.OnConnectFailed();
            }
            else
            {
                logger.Error("transportConnectionListener missing!");
            }

            return false;
        }

        #region Handover Helper Methods 

        /// <summary>
        /// Order matters here. This handler's own client is detached before it is closed, so its
        /// receive thread has no listener to report the closure to. The old handler's client is
        /// taken before old.UnInitialise clears that reference. A non-Ethernet old handler is only
        /// uninitialised, and this handler's client stays as it was.
        /// </summary>
        public virtual void Handover(ITransportHandler oldTransportHandler)
        {
            if (oldTransportHandler is EthernetTransportHandler old)
            {
                client?.SetListener(null);
                client?.CloseConnection();

                client = old.EthernetClient;
                client.SetListener(this);
            }

            oldTransportHandler.UnInitialise();
            Initialise();
        }

        // We need this as a break between the base and derived classes when handover happens.
        private EthernetClient EthernetClient
        {
            get { return client; }
        }

        #endregion

        public TransportConnectionInfo GetTransportConnectionInfo()
        {
            // Reports TCP and the endpoint the client was created with or took from the accepted
            // socket.
            return new TransportConnectionInfo.Builder().Type(TransportType.TCP)
                .SocketAddress(client.GetSocketAddress()).Build();
        }

        #region ITransportConnectionListener methods

        public virtual void OnDataReceived(TransportData data)
        {
            if (transportConnectionListener == null)
            {
                logger.Error("No TransportConnectionListener available!");
                return;
            }

            transportConnectionListener.OnDataReceived(data);
        }

        public virtual void OnConnectionClosed()
        {
            logger.Info("EthernetTransportHandler onConnectionClosed");
            transportConnectionListener?.OnConnectionClosed();
        }

        public void OnSendFailed(TransportData data, string reason)
        {
            if (transportConnectionListener == null)
            {
                logger.Error("No TransportConnectionListener available!");
                return;
            }

            transportConnectionListener.OnSendFailed(data, reason);
        }

        #endregion
    }
}
