/*
 * Accepts terminal TCP connections on a configured port on a dedicated thread. Each accepted
 * client goes to a new terminal identification handler, together with the connection listener the
 * server was given. Start discards any previous listener thread, then creates a
 * ConnectionListenerThread and runs its Run method on a new Thread; Run creates the TcpListener
 * and then blocks accepting clients until the listener is stopped. Close and socket creation share
 * a lock, so a stop that arrives before the socket exists keeps it from being created. Failures to
 * create or start the listening socket are reported through OnUnableToListenToConnection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using NLog;
using Ixdara.Vim.CompactFramework.Helpers;
using Ixdara.Vim.Internal.TerminalIdentification;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.TerminalIdentification.Transport;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol;

namespace Ixdara.Vim.Internal.ConnectionServer
{
    using System.Threading;

    class VimConnectionServer
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof (VimConnectionServer).ToString());

        /// <summary>
        /// Owns the listening socket for one Start of the server; a new instance is made on every
        /// Start, so the closed flag never needs resetting.
        /// </summary>
        internal class ConnectionListenerThread
        {
            private readonly IVimConnectionListener terminalConnectionListener;
            private TcpListener tcpListener;
            private VimConnectionServer Server;
            /// <summary>
            /// Guards closed and the creation and stopping of tcpListener, which happen on
            /// different threads: Close on the caller of Start or Stop, creation on the listener
            /// thread.
            /// </summary>
            private readonly object syncRoot = new object();
            private bool closed;

            /// <summary>
            /// Holds only the handler for the most recently accepted client; each new connection
            /// overwrites it.
            /// </summary>
            private VimTerminalIdentificationHandler TerminalIdentificationHandler;

            internal ConnectionListenerThread(IVimConnectionListener terminalConnectionListener, VimConnectionServer Server)
            {
                this.terminalConnectionListener = terminalConnectionListener;
                this.Server = Server;
            }

            internal void Run()
            {
                logger.Info("Start {0}", "ConnectionListenerThread");
                logger.Info("Listening for terminal connections on port {0} ..", Server.portNumber);

                CreateServerSocket();
                ListeningForConnectionsLoop();

                logger.Info("Exit {0}", "ConnectionListenerThread");
            }

            /// <summary>
            /// Stopping the listener makes a pending accept in ListeningForConnectionsLoop fail,
            /// which ends the loop and lets Run return.
            /// </summary>
            internal void Close()
            {
                lock (syncRoot)
                {
                    closed = true;
                    CloseServerSocket();
                }
            }

            private void CloseServerSocket()
            {
                if (tcpListener == null)
                {
                    return;
                }

                try
                {
                    tcpListener.Stop();
                }
                catch (Exception exception)
                {
                    logger.Error(exception, "Error closing server socket: ");
                }

                // Clearing the field also ends the while loop on its next check and makes later
                // CloseServerSocket calls return early.
                tcpListener = null;
            }

            private void CreateServerSocket()
            {
                try
                {
                    lock (syncRoot)
                    {
                        // If Close ran before this thread got here, no socket is created and the
                        // loop below returns at once.
                        if (closed)
                        {
                            return;
                        }
                        // IPAddress.Any binds every local interface. An out-of-range port such as
                        // 70000 makes the constructor throw, which the catch below reports as
                        // unable to listen; tcpListener stays null in that case.
                        tcpListener = new TcpListener(IPAddress.Any, Server.portNumber);
                    }
                }
                catch (Exception exception)
                {
                    logger.Error(exception, "Error creating ServerSocket: ");
                    terminalConnectionListener.OnUnableToListenToConnection(Server.portNumber);
                }
            }

            private void ListeningForConnectionsLoop()
            {
                // Null here means creation failed or Close already ran.
                if (tcpListener == null)
                {
                    return;
                }

                try
                {
                    while (tcpListener != null)
                    {
                        // Start binds and listens; a port already in use surfaces as the
                        // SocketException handled below.
                        tcpListener.Start();

                        var acceptTcpClientAsync = TcpHelper.AcceptTcpClientAsync(tcpListener);
                        // Result blocks this thread until a client connects; a failed accept
                        // arrives wrapped in an AggregateException.
                        var tcpClient = acceptTcpClientAsync.Result;

                        CreateTerminalIdentificationHandler(tcpClient);
                    }
                }
                catch (AggregateException exceptions)
                {
                    // Stopping the listener during a pending accept shows up as
                    // ObjectDisposedException and is logged at debug level as normal shutdown; any
                    // other inner exception is logged as an error. Returning true marks every
                    // inner exception handled, so nothing is rethrown and the thread exits.
                    exceptions.Handle(x =>
                    {
                        if (x is ObjectDisposedException)
                        {
                            logger.Debug("Stopping TcpListener triggered Socket ObjectDisposedException");
                        }
                        else
                        {
                            logger.Error(exceptions, "AggregateException waiting for connect: ");
                        }
                        return true;
                    });
                }
                catch (SocketException exception)
                {
                    logger.Error(exception, "Error starting ServerSocket: ");
                    terminalConnectionListener.OnUnableToListenToConnection(Server.portNumber);
                }
                catch (Exception exception)
                {
                    logger.Error(exception, "Exception waiting for connect: ");
                }
                
                logger.Debug("ServerSocket has been closed.");
            }

            /// <summary>
            /// Wraps the client in an identification transport and starts identification with the
            /// server's connection listener; the accept loop resumes once Start returns.
            /// </summary>
            private void CreateTerminalIdentificationHandler(TcpClient tcpClient)
            {
                IVimTransportHandler transportHandler = CreateTransportHandler(tcpClient);
                TerminalIdentificationHandler = new VimTerminalIdentificationHandler(transportHandler, terminalConnectionListener);
                TerminalIdentificationHandler.Start();
            }

            private IVimTransportHandler CreateTransportHandler(TcpClient tcpClient)
            {
                return new VimTerminalIdentificationTransportHandler(tcpClient);
            }
        }

        private int portNumber;
        private readonly IVimConnectionListener connectionListener;
        /// <summary>
        /// Current listener object and the thread running it; both are replaced on each Start.
        /// </summary>
        private ConnectionListenerThread connectionListenerThread;
        private Thread CLThread;

        internal VimConnectionServer(int portNumber, IVimConnectionListener listener)
        {
            this.portNumber = portNumber;
            connectionListener = listener;
        }

        internal void Start()
        {
            logger.Info("Starting connection server..");

            // Closing the previous listener first releases the port it held before the new thread
            // binds it.
            CloseConnectionListenerThreadIfAny();
            StartNewConnectionListenerThread();
        }

        internal void Stop()
        {
            logger.Info("Stopping connection server..");
            // Only signals the listener thread to close; it does not wait for the thread to exit.
            CloseConnectionListenerThreadIfAny();
        }

        private void StartNewConnectionListenerThread()
        {
            connectionListenerThread = new ConnectionListenerThread(connectionListener, this);
            CLThread = new Thread(connectionListenerThread.Run);
            CLThread.Start();
        }

        private void CloseConnectionListenerThreadIfAny()
        {
            if (connectionListenerThread != null)
            {
                connectionListenerThread.Close();
                connectionListenerThread = null;
            }
        }
    }
}
