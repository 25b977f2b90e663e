/*
 * Owns one TCP socket to a peer and the thread that reads from it. A client either wraps a socket
 * accepted from the terminal or connects itself to a stored endpoint in SetupConnection, which
 * then starts a ReceiveThread. That thread blocks on reads and hands each chunk to the current
 * IEthernetListener; when the read fails or the peer closes, it closes the socket and reports
 * OnConnectionClosed. Writes run on the caller's thread with a bounded retry, and the listener can
 * be swapped at any time, which is how a socket moves between transport handlers.
 */
using NLog;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ixdara.Vim.Internal.Transport.Ethernet
{
    internal class EthernetClient
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EthernetClient).ToString());

        /// <summary>
        /// Serialises CloseSocket, which both callers and the receive thread may run.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// Not readonly: SetListener replaces it during handover, and the receive thread reads it
        /// afresh for each chunk and on close.
        /// </summary>
        private IEthernetListener listener;
        /// <summary>
        /// Set to null once the socket is closed. The receive thread compares it with its own
        /// socket to tell whether that socket is still current.
        /// </summary>
        private TcpClient tcpClient;

        private readonly IPEndPoint socketAddress;
        private ReceiveThread receiveThread;

        public EthernetClient(TcpClient client, IEthernetListener listener)
        {
            tcpClient = client;
            this.listener = listener;
            // The endpoint is taken from the connected socket, so GetSocketAddress also works for
            // accepted connections.
            socketAddress = (IPEndPoint) tcpClient.Client.RemoteEndPoint;
        }

        public EthernetClient(IPEndPoint socketAddress, IEthernetListener listener)
        {
            this.socketAddress = socketAddress;
            this.listener = listener;
        }

        internal void SetListener(IEthernetListener listener)
        {
            this.listener = listener;
        }

        internal bool SetupConnection()
        {
            // An existing live socket is reused; a new one is created and connected only
            // otherwise.
            if (!IsConnected())
            {
                if (!Connect(socketAddress))
                {
                    logger.Warn("SetupConnection() failed");
                    return false;
                }
            }


            // Called even when the socket already existed; CreateReceiveThread avoids starting a
            // second reader for the same socket.
            return CreateReceiveThread();
        }

        public IPEndPoint GetSocketAddress()
        {
            return socketAddress;
        }

        internal void CloseConnection()
        {
            CloseSocket();
        }

        private void CloseSocket()
        {
            lock (syncLock)
            {
                // tcpClient becomes null even when closing threw, so a failed close is not retried
                // and IsConnected reports false afterwards.
                if (tcpClient != null)
                {
                    try
                    {
                        tcpClient.GetStream().Close();
                        tcpClient.Close();
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Failed to close socket: ");
                    }

                    tcpClient = null;
                    logger.Info("Connection closed");
                }
                else
                {
                    logger.Warn("Connection already closed");
                }
            }
        }

        internal void SendBytes(TransportData data)
        {
            WriteBytes(data.Bytes, 1);
        }

        private void WriteBytes(byte[] bytes, int attemptCount)
        {
            if (tcpClient != null)
            {
                try
                {
                    tcpClient.GetStream().Write(bytes, 0, bytes.Length);
                    tcpClient.GetStream().Flush();
                }
                catch (IOException e)
                {
                    logger.Error(e, "Failed to write to socket output stream:");
                    // Attempts 1 to 3 retry, so a write is tried four times in all. Only after the
                    // fourth IOException does the listener get OnSendFailed, with the bytes and a
                    // reason naming attempt 4. Other exception types are not caught here.
                    if (attemptCount <= 3)
                    {
                        WriteBytes(bytes, attemptCount + 1);
                    }
                    else
                    {
                        if (listener != null)
                        {
                            string reason = "Failed to write bytes (length:" + bytes.Length +
                                            ") to socket. " + attemptCount + ". attempt. Message:" +
                                            e.Message;
                            listener.OnSendFailed(new TransportData(TransportDataType.TransportMessage, bytes), reason);
                        }
                    }
                }
            }
            else
            {
                // With no socket, the bytes are dropped with a warning and nothing is reported to
                // the listener.
                logger.Warn("Connection closed: Failed to write bytes (length:" + bytes.Length +
                            ") to socket.");
            }
        }

        public bool IsConnected()
        {
            // Socket.Connected reflects the state as of the last I/O operation, so a peer that
            // vanished silently can still read as connected.
            return tcpClient != null && tcpClient.Client.Connected;
        }

        private bool Connect(IPEndPoint socketAddress)
        {
            try
            {
                tcpClient = new TcpClient();
                tcpClient.Connect(socketAddress);
                return true;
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
        }

        private bool CreateReceiveThread()
        {
            if (!IsReadyToCreateReceiveThread())
            {
                logger.Warn("Not ready to create receive thread.");
                return false;
            }

            // A thread already reading this very socket is kept; a thread left from an earlier
            // socket is replaced.
            if (receiveThread != null && receiveThread.socket == tcpClient)
            {
                logger.Warn("Receive thread already exists.");
                return true;
            }

            receiveThread = new ReceiveThread(this);
            receiveThread.Start();

            return true;
        }

        private bool IsReadyToCreateReceiveThread()
        {
            return (tcpClient != null);
        }

        internal class ReceiveThread
        {
            /// <summary>
            /// Each Read returns at most 9000 bytes, so a longer message arrives over several
            /// chunks and is reassembled above this class.
            /// </summary>
            private const int BufferSize = 9000;

            private int receivedLength;

            private readonly EthernetClient client;

            /// <summary>
            /// The socket this thread was created for, captured so later checks can tell whether
            /// the client has since moved to another socket.
            /// </summary>
            internal readonly TcpClient socket;

            private readonly byte[] receiveBuffer = new byte[BufferSize];
            private bool keepRunning = true;

            public ReceiveThread(EthernetClient myClient)
            {
                client = myClient;
                socket = myClient.tcpClient;
            }

            public ReceiveThread()
            {
            }

            public void Start()
            {
                Thread receiveThread = new Thread(RunThread);
                // Each Start begins a new thread, which runs until keepRunning is cleared by a
                // close or a read failure.
                receiveThread.Start();
            }

            private void RunThread()
            {
                logger.Debug("Start ReceiveThread");
                while (keepRunning)
                {
                    HandleBlockingSocketRead();
                }

                logger.Debug("Exit ReceiveThread");
            }

            private void HandleBlockingSocketRead()
            {
                // A null tcpClient means CloseSocket ran elsewhere. The thread then shuts down and
                // reports the closure instead of reading.
                if (client.tcpClient == null)
                {
                    logger.Debug("Socket not available.");
                    CloseConnection();
                    keepRunning = false;
                    return;
                }


                try
                {
                    // Blocks until data arrives, the peer closes, or the socket is closed
                    // underneath it. A closed socket throws and ends the thread through the catch
                    // below.
                    receivedLength =
                        socket.GetStream().Read(receiveBuffer, 0, receiveBuffer.Length);
                    if (receivedLength > 0)
                    {
                        HandleReceivedBytes(receiveBuffer, receivedLength);
                    }
                    else
                    {
                        // A return of 0 means the peer closed its side.
                        logger.Debug(
                            "Connection closed {0}",
                            receivedLength != 0 ? receivedLength.ToString() : "by peer");
                        CloseConnection();
                        keepRunning = false;
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e, "Unable to read from socket input stream: ");
                    CloseConnection();
                    keepRunning = false;
                }
            }

            private void HandleReceivedBytes(byte[] receiveBuffer, int receivedLength)
            {
                EthernetClient c = client;
                IEthernetListener l = c?.listener;

                if (l == null)
                {
                    logger.Error("No IEthernetListener available!");
                    return;
                }

                // Copied out because receiveBuffer is reused by the next Read while the listener
                // may keep the array.
                byte[] text = new byte[receivedLength];
                Array.Copy(receiveBuffer, text, receivedLength);

                l.OnDataReceived(new TransportData(TransportDataType.TransportMessage, text));
            }

            private void CloseConnection()
            {
                EthernetClient c = client;
                if (c == null)
                {
                    logger.Warn("Client is null");
                    return;
                }

                // Only the socket this thread owns is closed, so a thread outliving a reconnect
                // cannot close the newer socket.
                if (c.tcpClient == socket)
                {
                    c.CloseSocket();
                }

                // The listener is told whether or not this thread closed the socket. After a
                // handover has detached the listener with SetListener(null), nothing is reported.
                c.listener?.OnConnectionClosed();

                // Clears the slot only if it still refers to this thread, leaving a newer reader
                // untouched.
                if (c.receiveThread == this)
                {
                    c.receiveThread = null;
                }
            }
        }
    }
}
