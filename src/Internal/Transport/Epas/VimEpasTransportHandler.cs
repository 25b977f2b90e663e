/*
 * Frames outgoing data with the EPAS length prefix and reassembles incoming TCP chunks into whole
 * messages before passing their payloads to the Ethernet handler base. Received bytes accumulate
 * in collectedBytes, and each call peels off complete messages and keeps any tail. A one-shot
 * reception timer discards a tail that stays unfinished. Once started, a repeating keep-alive
 * timer sends empty messages, and an optional connection-broken timer, restarted by each receipt,
 * closes the client when nothing arrives within its period. Timer callbacks run on thread-pool
 * threads, while receipts arrive from the client's event thread.
 */
using System;
using System.Threading;
using NLog;
using Ixdara.Vim.Internal.Global;
using Ixdara.Vim.Internal.Transport.Ethernet;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Transport.Epas
{
    internal class VimEpasTransportHandler : VimEthernetTransportHandler
    {
        static readonly Logger logger = LogManager.GetLogger(typeof (VimEpasTransportHandler).ToString());

        /// <summary>
        /// Seconds a partial message may sit in collectedBytes before it is discarded.
        /// </summary>
        private const int MESSAGE_RECEPTION_TIMEOUT_IN_SECONDS = 5;
        private const int KEEP_ALIVE_INTERVAL_IN_SECONDS = 5;
        /// <summary>
        /// Added to twice the keep-alive interval, so the broken timer fires after 2 * 5 * 1000 +
        /// 500 = 10500 ms without received bytes.
        /// </summary>
        private const int DELTA_CONNECTION_BROKEN_IN_MILLISECONDS = 500;

        /// <summary>
        /// 32 * 1024 - 3 = 32765. It is compared with the framed length, prefix included, and
        /// exceeding it only logs a warning.
        /// </summary>
        private const int MAX_EPAS_MESSAGE_BYTES = (1024*32) - 3;

        /// <summary>
        /// Bytes received but not yet consumed as whole messages; null when nothing is pending.
        /// </summary>
        protected byte[] collectedBytes;

        private Timer messageReceptionTimerTask;
        private Timer keepAliveTimerTask;
        private Timer connectionBrokenTimerTask;

        /// <summary>
        /// Guards StartTransportKeepAlive so that repeated calls do not restart the timers.
        /// </summary>
        private bool keepAliveActive;

        /// <summary>
        /// Read once per instance from the global config; detection is enabled when no global
        /// instance exists.
        /// </summary>
        private readonly bool connectionBrokenDetection = VimGlobal.GetInstance()?.Config.ConnectionBrokenDetection ?? true;

        internal VimEpasTransportHandler() {}

        internal VimEpasTransportHandler(System.Net.IPEndPoint socketAddress) : base(socketAddress) {}

        internal VimEpasTransportHandler(System.Net.Sockets.TcpClient tcpClient) : base(tcpClient) {}

        public override void Initialise()
        {
            logger.Info("VimEpasTransportHandler initialise");
            // Called by OpenConnection after a successful connect and by Handover, so keep-alive
            // starts whenever a connection is opened or taken over.
            StartTransportKeepAlive();
        }

        public override void UnInitialise()
        {
            logger.Info("VimEpasTransportHandler unInitialise");
            StopTransportKeepAlive();
            CancelMessageReceptionTimerTask();
            // Timers are stopped before the base drops the listener and client references.
            base.UnInitialise();
        }

        public override void CloseConnection()
        {
            logger.Info("VimEpasTransportHandler CloseConnection()");
            StopTransportKeepAlive();
            CancelMessageReceptionTimerTask();

            if (client != null)
            {
                client.CloseConnection();
            }
        }

        public override void StartTransportKeepAlive()
        {
            if(keepAliveActive)
                return;

            ScheduleKeepAliveTimerTask();
            if (connectionBrokenDetection)
            { 
                ScheduleConnectionBrokenTimerTask();
            }

            keepAliveActive = true;
        }

        public override void StopTransportKeepAlive()
        {
            CancelKeepAliveTimerTask();
            CancelConnectionBrokenTimerTask();
            keepAliveActive = false;
        }

        public override void ReceivedBytes(byte[] receivedBytes)
        {
            // Any incoming bytes, keep-alives included, show the link is alive, so the broken
            // timer is restarted before parsing.
            if (keepAliveActive && connectionBrokenDetection)
            {
                ResetConnectionBrokenTimer();
            }

            AppendToCollectedBytes(receivedBytes);
            byte[] contentBytes;
            // Extracts messages until the buffer is empty or only an incomplete message remains.
            // When the extractor reports no content, it leaves collectedBytes unchanged, and that
            // ends the loop.
            while (!IsCollectedBytesEmpty() && HasContent(contentBytes = ExtractContent()))
            {
                // A zero-length payload is a keep-alive; it is consumed without being passed up.
                if (contentBytes.Length > 0)
                {
                    base.ReceivedBytes(contentBytes);
                }
            }

            // When nothing is pending, the reception timer is cancelled. A leftover tail restarts
            // it, so the five seconds count from the latest chunk.
            if (IsCollectedBytesEmpty())
            {
                CancelMessageReceptionTimerTask();
                return;
            }

            SetupMessageReceptionTimer();
        }

        public override void ConnectionClosed()
        {
            logger.Info("VimEpasTransportHandler connectionClosed");
            StopTransportKeepAlive();
            CancelMessageReceptionTimerTask();
            base.ConnectionClosed();
        }

        public override void SendData(VimTransportData data)
        {
            if (data?.Bytes == null)
            {
                logger.Error("Ignoring send without data");
                return;
            }

            // Replaces data.Bytes in place, so the caller's object holds the framed message
            // afterwards.
            ConvertDataBytesToEpasMessage(data);
            LogErrorIfMessageSizeIsLargerThanMaxSize(data);
            base.SendData(data);
            // Only messages with payload beyond the four-byte prefix start keep-alive; an empty
            // keep-alive frame is exactly four bytes.
            if (data.Bytes.Length > VimEpasConstants.PrefixLengthBytesCount)
            {
                StartTransportKeepAlive();
            }
        }

        private void ScheduleConnectionBrokenTimerTask()
        {
            logger.Trace("(Re)starting connection broken timer");

            connectionBrokenTimerTask?.Dispose();

            // One-shot: a period of -1 ms disables repetition, so the timer fires once unless
            // ResetConnectionBrokenTimer replaces it.
            connectionBrokenTimerTask = new Timer(ConnectionBrokenTimeout,
                                                  null,
                                                  TimeSpan.FromMilliseconds(
                                                                            (2 * KEEP_ALIVE_INTERVAL_IN_SECONDS * 1000) +
                                                                            DELTA_CONNECTION_BROKEN_IN_MILLISECONDS),
                                                  TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Closing the client only queues a close on its event thread. Exceptions are caught so
        /// they do not escape the timer callback.
        /// </summary>
        private void ConnectionBrokenTimeout(object info)
        {
            try
            {
                logger.Error("Broken connection detected!");
                StopTransportKeepAlive();
                client.CloseConnection();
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

        private void ScheduleKeepAliveTimerTask()
        {
            logger.Info("Start keep alive");

            keepAliveTimerTask?.Dispose();

            // Fires first after one interval, then every interval until it is disposed.
            keepAliveTimerTask = new Timer(KeepAliveTimeout,
                                           null,
                                           TimeSpan.FromSeconds(KEEP_ALIVE_INTERVAL_IN_SECONDS),
                                           TimeSpan.FromSeconds(KEEP_ALIVE_INTERVAL_IN_SECONDS));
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
            // An empty payload becomes a four-byte frame with length zero. When this handler
            // receives such a frame, it drops it without passing it up.
            SendData(new VimTransportData(new byte[] {}));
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

        private void ScheduleMessageReceptionTimerTask()
        {
            // Fires once after five seconds; SetupMessageReceptionTimer cancels any previous timer
            // first.
            messageReceptionTimerTask = new Timer(MessageReceptionTimeout,
                                                  null,
                                                  TimeSpan.FromSeconds(MESSAGE_RECEPTION_TIMEOUT_IN_SECONDS),
                                                  TimeSpan.FromMilliseconds(-1));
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
        /// Overridable hook. The default logs the pending bytes and discards them, so the next
        /// chunk starts a fresh message.
        /// </summary>
        protected virtual void OnMessageReceptionTimeout()
        {
            logger.Warn("Message reception timeout after {0} seconds. " +
                        "Discarding incomplete message: '{1}'", MESSAGE_RECEPTION_TIMEOUT_IN_SECONDS,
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

        /// <summary>
        /// Overridable so a subclass can parse collectedBytes differently. The loop in
        /// ReceivedBytes treats a null result as no complete message.
        /// </summary>
        protected virtual byte[] ExtractContent()
        {
            return ExtractEpasContentFromCollectedBytes();
        }

        private bool IsCollectedBytesEmpty()
        {
            return collectedBytes.IsEmpty();
        }

        private void ConvertDataBytesToEpasMessage(VimTransportData data)
        {
            var epasMessageFromContentBytes = VimEpasMessageConverter.ToMessage(data.Bytes);
            data.Bytes = epasMessageFromContentBytes;
        }

        private bool HasContent(byte[] contentBytes)
        {
            return contentBytes != null;
        }

        private byte[] ExtractEpasContentFromCollectedBytes()
        {
            var contentExtractor = new VimEpasContentExtractor(collectedBytes);
            contentExtractor.Run();

            // The remainder is null when the buffer held exactly one message, and is the whole
            // buffer when no message was complete.
            collectedBytes = contentExtractor.Remainder;
            return contentExtractor.Content;
        }

        private void AppendToCollectedBytes(byte[] receivedBytes)
        {
            if (collectedBytes == null)
            {
                // The first chunk is kept by reference, not copied; the client hands over a fresh
                // array for each read.
                collectedBytes = receivedBytes;
            }
            else
            {
                collectedBytes = collectedBytes.ConcatenateByteArrays(receivedBytes);
            }
        }

        private void LogErrorIfMessageSizeIsLargerThanMaxSize(VimTransportData data)
        {
            var messageLengthInBytes = data.Bytes.Length;
            if (messageLengthInBytes > MAX_EPAS_MESSAGE_BYTES)
            {
                logger.Warn("Message size ({0} bytes) larger than max size " +
                            "({1} bytes) the terminal can handle. Trying to send anyway...", messageLengthInBytes,
                            MAX_EPAS_MESSAGE_BYTES);
            }
        }
    }
}
