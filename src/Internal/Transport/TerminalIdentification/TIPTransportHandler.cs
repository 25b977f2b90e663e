using NLog;
using System.Net;
using System.Net.Sockets;
using Ixdara.Vim.Internal.Transport.Epas;

namespace Ixdara.Vim.Internal.Transport.TerminalIdentification
{
    // TCP transport handler used during terminal identification process. TIP will be used as protocol.
    internal class TIPTransportHandler : EpasTransportHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(TIPTransportHandler).ToString());

        internal TIPTransportHandler(TcpClient tcpClient)
            : base(tcpClient)
        { }

        internal TIPTransportHandler(IPEndPoint socketAddress)
            : base(socketAddress)
        { }

        /// <summary>
        /// One message is allowed per connection, so a timeout closes the connection. The terminal
        /// then has to connect again.
        /// </summary>
        protected override void OnMessageReceptionTimeout()
        {
            base.OnMessageReceptionTimeout();

            // VIM supports one message per connection.
            // During TIP an invalid message shall lead to connection closed.
            // "Timeout" is here considered an invalid message. A new connection needs to be initiated.
            CloseConnection();
        }

        /// <summary>
        /// Returns null for a missing or empty body, or for a body that fails the check. Null is
        /// handled as if nothing was received.
        /// </summary>
        protected override byte[] ExtractContent()
        {
            // First let the EPAS part of the stack extract its content
            byte[] content = base.ExtractContent();

            if (content == null || content.Length == 0)
            {
                return null;
            }

            return ExtractTIPMessageContent(content);
        }

        /// <summary>
        /// Hands EPAS a new TransportData with the TIP-framed bytes, so EPAS adds the length
        /// prefix to those; the caller's TransportData stays as it was.
        /// </summary>
        public override void SendData(TransportData data)
        {
            if (data?.Bytes == null)
            {
                logger.Error("Ignoring send without data");
                return;
            }

            ConvertDataBytesToTIPMessage(ref data);
            base.SendData(data);                // Pass the converted data on to EPAS
        }

        private byte[] ExtractTIPMessageContent(byte[] bytes)
        {
            bool isValidTIPMessage = TIPMessageValidator.IsValid(bytes);
            if (!isValidTIPMessage)
            {
                logger.Error("TIP message validation failed");
                return null; // "Nothing was transferred"
            }

            byte[] tipContentBytes = TIPMessageConverter.FromTIPMessage(bytes);
            return tipContentBytes;
        }

        private void ConvertDataBytesToTIPMessage(ref TransportData data)
        {
            byte[] tipMessageBytes = TIPMessageConverter.ToTIPMessage(data.Bytes);
            data = new TransportData(data.Type, tipMessageBytes);
        }
    }
}
