/*
 * EPAS transport used while a terminal identifies itself. On top of the length framing, each
 * received message is classified as TIP when its first 4 bytes hold format id 1, or as Nexo when
 * it starts with '{'; anything else is discarded. Outgoing TIP data gets the format id prepended
 * before framing. A partial message left waiting for 5 seconds is dropped and also closes the
 * connection.
 */
using System.Net;
using NLog;
using System.Net.Sockets;
using Ixdara.Vim.Internal.Transport.Epas;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Transport.TerminalIdentification
{
    internal class IdentificationTransportHandler : EpasTransportHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(IdentificationTransportHandler).ToString());

        internal IdentificationTransportHandler(TcpClient tcpClient, bool detectBrokenConnections)
            : base(tcpClient, detectBrokenConnections)
        {
        }

        internal IdentificationTransportHandler(IPEndPoint socketAddress, bool detectBrokenConnections)
            : base(socketAddress, detectBrokenConnections)
        {
        }

        protected override void OnMessageReceptionTimeout()
        {
            base.OnMessageReceptionTimeout();
            // CloseConnection here is the EPAS override, so the timers stop as well as the socket
            // closing.
            CloseConnection();
        }

        protected override TransportData ExtractContent()
        {
            TransportData applicationMessage = base.ExtractContent();
            if (applicationMessage == null)
            {
                return null;
            }

            // Empty messages pass through untouched so the base can drop them as keep-alives. This
            // also keeps bytes[0] below from running on an empty array.
            if (applicationMessage.Bytes == null || applicationMessage.Bytes.Length == 0)
            {
                return applicationMessage;
            }

            return ExtractIdentificationMessageContent(applicationMessage);
        }

        private TransportData ExtractIdentificationMessageContent(TransportData data)
        {
            if (TipMessageValidator.IsTipMessage(data.Bytes))
            {
                byte[] tipApplicationMessage = TipMessageConverter.ToTipMessagePayload(data.Bytes);
                return new TransportData(TransportDataType.IdentificationTip, tipApplicationMessage);
            }

            if (IsNexoIdentificationMessage(data.Bytes))
            {
                return new TransportData(TransportDataType.IdentificationNexo, data.Bytes);
            }

            logger.Error(
                "Discarding unknown identification message: {0}",
                BytesUtil.ConvertBytesToLogString(data.Bytes));
            // Null makes the base extraction loop stop, as it would for an incomplete message.
            return null;
        }

        /// <summary>
        /// Detects Nexo message involving checking the beginning of the bytes
        /// </summary>
        private bool IsNexoIdentificationMessage(byte[] bytes)
        {
            if (bytes == null)
            {
                return false;
            }

            return bytes[0] == '{';
        }

        public override void SendData(TransportData data)
        {
            if (data?.Bytes == null)
            {
                logger.Error("Ignoring send without data");
                return;
            }

            TransportData identificationMessage = data;
            if (data.Type == TransportDataType.IdentificationTip)
            {
                // Example: a 2-byte payload becomes 00 00 00 01 followed by the payload here, and
                // the base then prefixes 00 00 00 06 for the resulting 6 bytes.
                identificationMessage = ConvertToTipApplicationMessage(data);
            }

            base.SendData(identificationMessage);
        }

        private TransportData ConvertToTipApplicationMessage(TransportData data)
        {
            byte[] bytes = TipMessageConverter.ToTipApplicationMessage(data.Bytes);
            return new TransportData(TransportDataType.ApplicationMessage, bytes);
        }
    }
}
