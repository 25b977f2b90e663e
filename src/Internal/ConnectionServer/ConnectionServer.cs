/*
 * Accepts TCP connections on a port on all local interfaces, using a dedicated thread. Each
 * accepted client goes to IServerListener.OnConnect. Start closes any existing listener and spawns
 * a thread that binds the socket and blocks in the accept loop. Stop marks the server closed and
 * stops the listener, which makes the pending accept fail and ends the loop. The closed flag and
 * the socket creation share one lock, so a Stop that happens before the thread binds keeps the
 * socket from ever being opened.
 */
using NLog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdara.Vim.Internal.ConnectionServer
{
    internal class ConnectionServer
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(ConnectionServer).ToString());

        private readonly int portNumber;
        private TcpListener tcpListener;
        private readonly IServerListener serverListener;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Set only by Stop and never reset, so after Stop a later Start spawns a thread that
        /// returns without binding.
        /// </summary>
        private bool closed;

        internal ConnectionServer(int portNumber, IServerListener listener)
        {
            this.portNumber = portNumber;
            serverListener = listener;
        }

        internal void Start()
        {
            logger.Info("Starting connection server..");
            // Closes any previous listener first so the port can be bound again by the new thread.
            StopListening();
            StartListening();
        }

        internal void Stop()
        {
            logger.Info("Stopping connection server..");
            lock (syncRoot)
            {
                closed = true;
                StopListening();
            }
        }

        private void StartListening()
        {
            new Thread(RunThread).Start();
        }

        private void StopListening()
        {
            CloseServerSocket();
        }

        private void RunThread()
        {
            logger.Info("Start connect listener thread");

            logger.Info("Listening for terminal connections on port {0} ..", portNumber);

            CreateServerSocket();
            ListeningLoop();

            logger.Info("Exit connect listener thread");
        }

        private void CreateServerSocket()
        {
            try
            {
                lock (syncRoot)
                {
                    // Checked inside the lock so a Stop that ran before this point wins and no
                    // socket is opened.
                    if (closed)
                    {
                        return;
                    }
                    // IPAddress.Any accepts connections on every local interface.
                    var listener = new TcpListener(IPAddress.Any, portNumber);
                    listener.Start();
                    tcpListener = listener;
                }
            }
            catch (Exception e)
            {
                // The failure is reported to the listener so it can react to the port being
                // unavailable, for example because it is already in use.
                logger.Error(e, "Error creating ServerSocket: ");
                // If creation or binding fails, tcpListener stays null and the listening loop
                // returns at once.
                serverListener.OnUnableToListenOnPort(portNumber);
            }
        }

        private void CloseServerSocket()
        {
            if (tcpListener != null)
            {
                try
                {
                    tcpListener.Stop();
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error closing server socket: ");
                }

                tcpListener = null;
            }
        }

        private void ListeningLoop()
        {
            if (tcpListener == null)
            {
                return;
            }

            try
            {
                while (tcpListener != null)
                {
                    tcpListener.Start();
                    Task<TcpClient> clientSocketTask = tcpListener.AcceptTcpClientAsync();
                    // Blocks until a client connects. OnConnect runs on this thread, so the next
                    // accept waits until the listener returns.
                    HandleConnect(clientSocketTask.Result);
                }
            }
            catch (AggregateException e)
            {
                // Every inner exception is marked handled, so nothing is rethrown. A disposed
                // listener is the normal result of Stop and is logged at debug level; anything
                // else is logged as an error, and the loop ends in both cases.
                e.Handle(x =>
                {
                    if (x is ObjectDisposedException)
                    {
                        logger.Debug("Stopping TcpListener triggered Socket ObjectDisposedException");
                    }
                    else
                    {
                        logger.Error(e, "AggregateException waiting for connect: ");
                    }
                    return true;
                });
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception waiting for connect: ");
            }

            logger.Debug("ServerSocket has been closed.");
        }

        private void HandleConnect(TcpClient tcpClient)
        {
            serverListener.OnConnect(tcpClient);
        }
    }
}
