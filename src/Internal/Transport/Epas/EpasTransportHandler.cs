/*
 * Adds EPAS framing and liveness checks on top of the Ethernet transport. Outgoing data gets a
 * 4-byte big-endian length prefix, and incoming chunks are gathered in collectedBytes until whole
 * messages can be cut off and passed up one by one. Three timers run alongside: a periodic
 * keep-alive that sends empty messages, an optional one-shot broken-connection timer restarted by
 * every received chunk, and a one-shot reception timer that discards a partial message left
 * waiting too long. The timers fire on thread-pool threads, and each callback catches and logs any
 * exception.
 */
using NLog;
using System;
using System.Threading;
using Ixdara.Vim.Internal.Transport.Ethernet;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    using System.Net;
    using System.Net.Sockets;

    internal class EpasTransportHandler : EthernetTransportHandler
    {
        /// <summary>
        /// Seconds a partial message may wait in collectedBytes before OnMessageReceptionTimeout
        /// discards it.
        /// </summary>
        private const int MessageReceptionTimeoutInSeconds = 5;
        /// <summary>
        /// Serves as both the first delay and the period of the keep-alive timer; the
        /// broken-connection limit is derived from it as well.
        /// </summary>
        private const int KeepAliveIntervalInSeconds = 5;

        /// <summary>
        /// Slack added to two keep-alive intervals: 2 * 5 * 1000 + 500 = 10500 ms without any
        /// received data marks the connection as broken.
        /// </summary>
        private const int DeltaConnectionBrokenInMilliseconds = 500;

        /// <summary>
        /// Only a warning threshold for outgoing framed messages; larger messages are still sent.
        /// </summary>
        private const int MaxTerminalTransportMessageBytes = 32765;

        /// <summary>
        /// Received bytes not yet cut into messages; null or empty when nothing is pending.
        /// </summary>
        protected byte[] collectedBytes;

        private static readonly Logger logger = LogManager.GetLogger(typeof(EpasTransportHandler).ToString());

        private Timer messageReceptionTimerTask;
        private Timer keepAliveTimerTask;
        private Timer connectionBrokenTimerTask;

        /// <summary>
        /// Fixed per instance. When false, keep-alives are still sent, but silence from the peer is
        /// never treated as a broken connection.
        /// </summary>
        private readonly bool connectionBrokenDetection;

        /// <summary>
        /// Guards StartTransportKeepAlive so that repeated calls, such as the one after every send,
        /// do not restart the timers.
        /// </summary>
        private bool keepAliveActive;

        internal EpasTransportHandler(bool detectBrokenConnections)
        {
            connectionBrokenDetection = detectBrokenConnections;
        }

        internal EpasTransportHandler(IPEndPoint socketAddress, bool detectBrokenConnections)
            : base(socketAddress)
        {
            connectionBrokenDetection = detectBrokenConnections;
        }

        internal EpasTransportHandler(TcpClient tcpClient, bool detectBrokenConnections)
            : base(tcpClient)
        {
            connectionBrokenDetection = detectBrokenConnections;
        }

        /// <summary>
        /// Called by the base OpenConnection after a successful connect and at the end of Handover.
        /// </summary>
        public override void Initialise()
        {
            logger.Info("EpasTransportHandler initialise");
            StartTransportKeepAlive();
        }

        /// <summary>
        /// Timers are stopped before the base clears the listener and client references.
        /// </summary>
        public override void UnInitialise()
        {
            logger.Info("EpasTransportHandler unInitialise");
            StopTransportKeepAlive();
            CancelMessageReceptionTimerTask();
            base.UnInitialise();
        }

        /// <summary>
        /// Unlike the base version, this also stops all timers, so neither keep-alives nor the
        /// broken-connection check outlive the socket.
        /// </summary>
        public override void CloseConnection()
        {
            logger.Info("EpasTransportHandler CloseConnection()");
            StopTransportKeepAlive();
            CancelMessageReceptionTimerTask();
            if (client != null)
            {
                client.CloseConnection();
            }
        }

        /// <summary>
        /// Starting is idempotent through keepAliveActive. The broken-connection timer is armed
        /// alongside only when detection was enabled.
        /// </summary>
        public override void StartTransportKeepAlive()
        {
            if (!keepAliveActive)
            {
                ScheduleKeepAliveTimerTask();
                if (connectionBrokenDetection)
                {
                    ScheduleConnectionBrokenTimerTask();
                }

                keepAliveActive = true;
            }
        }

        /// <summary>
        /// Runs unconditionally and tolerates timers that were never started, because each cancel
        /// checks for null.
        /// </summary>
        public override void StopTransportKeepAlive()
        {
            CancelKeepAliveTimerTask();
            CancelConnectionBrokenTimerTask();

            keepAliveActive = false;
        }

        #region ITransportConnectionListener methods

        /// <summary>
        /// Called from the client's receive thread with raw chunks whose boundaries need not match
        /// message boundaries.
        /// </summary>
        public override void OnDataReceived(TransportData data)
        {
            // Any incoming chunk, including the peer's keep-alives, restarts the 10500 ms window.
            // The timer is only touched while keep-alive is active, so a stopped handler does not
            // rearm it.
            if (keepAliveActive && connectionBrokenDetection)
            {
                ResetConnectionBrokenTimer();
            }

            AppendToCollectedBytes(data);
            // Cuts messages off the front until the rest is empty or incomplete. Example: with 00
            // 00 00 03 41 42 43 00 00 pending, 41 42 43 is passed up first; the two leftover bytes
            // then fail validation, content is null, and the loop stops with 00 00 still pending.
            while (!IsCollectedBytesEmpty())
            {
                TransportData content = ExtractContent();
                if (!HasContent(content))
                {
                    break;
                }

                // Zero-length messages are the peer's keep-alives; they are consumed here and
                // never passed up.
                if (content.Bytes.Length != 0)
                {
                    base.OnDataReceived(content);
                }
            }

            // The reception timer runs only while a partial message is pending and is restarted on
            // every chunk. The 5 seconds therefore count from the last data received, not from the
            // first byte of the message.
            if (IsCollectedBytesEmpty())
            {
                CancelMessageReceptionTimerTask();
            }
            else
            {
                SetupMessageReceptionTimer();
            }
        }

        /// <summary>
        /// Reached when the receive thread sees the socket close; timers are stopped before the
        /// event goes up to the listener.
        /// </summary>
        public override void OnConnectionClosed()
        {
            logger.Info("EpasTransportHandler onConnectionClosed");
            StopTransportKeepAlive();
            CancelMessageReceptionTimerTask();
            base.OnConnectionClosed();
        }

        #endregion

        public override void SendData(TransportData data)
        {
            if (data?.Bytes == null)
            {
                logger.Error("Ignoring send without data");
                return;
            }

            // An empty payload becomes a 4-byte frame stating length 0, the same frame the
            // keep-alive sends.
            TransportData epasMessage = ConvertToTransportMessage(data);
            LogErrorIfMessageSizeIsLargerThanMaxSize(epasMessage);
            base.SendData(epasMessage);
            // Only a frame longer than its 4-byte prefix starts keep-alive, so keep-alive frames
            // themselves never do. The connection must also exist, since the base may have failed
            // to connect and discarded the send.
            if (IsConnected() && epasMessage.Bytes.Length > 4)
            {
                StartTransportKeepAlive();
            }
        }

        #region Connection Broken timers methods

        private void ScheduleConnectionBrokenTimerTask()
        {
            logger.Trace("(Re)starting connection broken timer");
            // Disposes any earlier timer so it is not left running beside the new one. Period -1
            // makes the timer fire only once.
            connectionBrokenTimerTask?.Dispose();
            connectionBrokenTimerTask = new Timer(
                ConnectionBrokenTimeout,
                null,
                2 * KeepAliveIntervalInSeconds * 1000 + DeltaConnectionBrokenInMilliseconds,
                -1);
        }

        /// <summary>
        /// Closing the client ends the receive thread, whose exit path reports OnConnectionClosed
        /// to the listener.
        /// </summary>
        private void ConnectionBrokenTimeout(object info)
        {
            try
            {
                logger.Error("Broken connection detected!");
                StopTransportKeepAlive();
                if (client != null)
                {
                    client.CloseConnection();
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "ConnectionBrokenTimeout Exception: ");
            }
        }

        private void CancelConnectionBrokenTimerTask()
        {
            if (connectionBrokenTimerTask != null)
            {
                connectionBrokenTimerTask.Dispose();
                connectionBrokenTimerTask = null;
            }
        }

        private void ResetConnectionBrokenTimer()
        {
            CancelConnectionBrokenTimerTask();
            ScheduleConnectionBrokenTimerTask();
        }

        #endregion

        #region Keep Alive timer methods

        private void ScheduleKeepAliveTimerTask()
        {
            logger.Info("Start keep alive");
            keepAliveTimerTask?.Dispose();

            // The first keep-alive goes out 5000 ms after start, then one every 5000 ms until
            // cancelled.
            keepAliveTimerTask = new Timer(
                KeepAliveTimeout,
                null,
                KeepAliveIntervalInSeconds * 1000,
                KeepAliveIntervalInSeconds * 1000);
        }

        private void KeepAliveTimeout(object info)
        {
            try
            {
                SendKeepAliveMessage();
            }
            catch (Exception e)
            {
                logger.Error(e, "KeepAliveTimeout Exception: ");
            }
        }

        private void SendKeepAliveMessage()
        {
            logger.Trace("Sending keep alive");
            // Goes through SendData, so the empty payload gets its length prefix. For an
            // ECR-initiated connection, the base may also attempt a reconnect.
            SendData(new TransportData(TransportDataType.ApplicationMessage, new byte[0]));
        }

        private void CancelKeepAliveTimerTask()
        {
            logger.Info("Stop keep alive");
            if (keepAliveTimerTask != null)
            {
                keepAliveTimerTask.Dispose();
                keepAliveTimerTask = null;
            }
        }

        #endregion

        #region Message Reception Timer Methods

        private void ScheduleMessageReceptionTimerTask()
        {
            // One-shot: period -1 fires the callback once after 5000 ms.
            // SetupMessageReceptionTimer cancels any earlier timer before this runs.
            messageReceptionTimerTask = new Timer(
                MessageReceptionTimeout,
                null,
                MessageReceptionTimeoutInSeconds * 1000,
                -1);
        }

        private void MessageReceptionTimeout(object info)
        {
            try
            {
                OnMessageReceptionTimeout();
            }
            catch (Exception e)
            {
                logger.Error(e, "OnMessageReceptionTimeout Exception: ");
            }
        }

        /// <summary>
        /// Virtual so subclasses can react further. This version only logs the pending bytes and
        /// drops them, so the next chunk starts a fresh message.
        /// </summary>
        protected virtual void OnMessageReceptionTimeout()
        {
            logger.Warn("Message reception timeout after {0} seconds. Discarding incomplete message: '{1}'",
                MessageReceptionTimeoutInSeconds,
                BytesUtil.ConvertBytesToLogString(collectedBytes));

            EmptyCollectedBytes();
        }

        private void EmptyCollectedBytes()
        {
            collectedBytes = null;
        }

        private void CancelMessageReceptionTimerTask()
        {
            if (messageReceptionTimerTask != null)
            {
                messageReceptionTimerTask.Dispose();
                messageReceptionTimerTask = null;
            }
        }

        private void SetupMessageReceptionTimer()
        {
            CancelMessageReceptionTimerTask();
            ScheduleMessageReceptionTimerTask();
        }

        #endregion

        #region Process received data methods

        /// <summary>
        /// Content is application message which has header removed (i.e. uint with length of content)
        /// In case of not enough data received and no application message available content is null
        /// </summary>
        protected virtual TransportData ExtractContent()
        {
            return ExtractApplicationMessageFromCollectedBytes();
        }

        private bool IsCollectedBytesEmpty()
        {
            return BytesUtil.IsEmpty(collectedBytes);
        }

        private TransportData ConvertToTransportMessage(TransportData data)
        {
            byte[] bytes = TransportMessageConverter.ToTransportMessage(data.Bytes);
            return new TransportData(TransportDataType.TransportMessage, bytes);
        }

        private bool HasContent(TransportData content)
        {
            // Null content means no complete message was found. A non-null empty array is a
            // zero-length message and keeps the loop going.
            return content?.Bytes != null;
        }

        private TransportData ExtractApplicationMessageFromCollectedBytes()
        {
            ApplicationMessageExtractor extractor = new ApplicationMessageExtractor(collectedBytes);
            extractor.Run();
            // collectedBytes is replaced on every call with one of three values: the remainder
            // after a message, null when the message used up the buffer, or the unchanged buffer
            // when no complete message was there.
            collectedBytes = extractor.Remainder;
            return extractor.Content;
        }

        private void AppendToCollectedBytes(TransportData data)
        {
            if (data == null)
            {
                return;
            }

            if (collectedBytes == null)
            {
                // Keeps the received array itself rather than a copy; EthernetClient hands over a
                // fresh array for each chunk.
                collectedBytes = data.Bytes;
            }
            else
            {
                collectedBytes = BytesUtil.ConcatenateByteArrays(collectedBytes, data.Bytes);
            }
        }

        private void LogErrorIfMessageSizeIsLargerThanMaxSize(TransportData data)
        {
            int messageSize = data.Bytes.Length;
            if (messageSize > MaxTerminalTransportMessageBytes)
            {
                logger.Warn(
                    "Message size ({0} bytes) larger than max size ({1} bytes) the terminal can handle. Trying to send anyway...",
                    messageSize,
                    MaxTerminalTransportMessageBytes);
            }
        }

        #endregion
    }
}
