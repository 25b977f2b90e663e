/*
 * Specialises the EPAS transport for the identification phase. Content extracted by the base class
 * is validated and stripped of its four-byte format prefix before it is passed on, while outgoing
 * data gets the prefix just before the base class sends it. When no message arrives in time, the
 * terminal gets a message format error response and the connection is closed.
 */
using System.Net;
using System.Net.Sockets;
using NLog;
using Ixdara.Vim.Internal.Transport;
using Ixdara.Vim.Internal.Transport.Epas;
using Ixdara.Vim.Internal.Util;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json;

namespace Ixdara.Vim.Internal.TerminalIdentification.Transport
{
    internal class VimTerminalIdentificationTransportHandler : VimEpasTransportHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(VimTerminalIdentificationTransportHandler).ToString());

        internal VimTerminalIdentificationTransportHandler(TcpClient tcpClient) : base(tcpClient)
        {
        }

        internal VimTerminalIdentificationTransportHandler(IPEndPoint socketAddress) : base(socketAddress)
        {
        }

        protected override void OnMessageReceptionTimeout()
        {
            // Base timeout handling runs first. The error response then goes through SendData, so
            // it is framed like any other message, and the connection closes only after SendData
            // returns.
            base.OnMessageReceptionTimeout();

            SendMessageFormatErrorResponseToTerminal();
            CloseConnection();
        }

        protected override byte[] ExtractContent()
        {
            byte[] contentBytes = base.ExtractContent();
            if (contentBytes == null)
            {
                return null;
            }

            return ExtractTIPMessageContent(contentBytes);
        }

        public override void SendData(VimTransportData data)
        {
            if (data?.Bytes == null)
            {
                logger.Error("Ignoring send without data");
                return;
            }

            // Replaces the bytes on the caller's data object in place, so that object holds framed
            // bytes afterwards; empty data stays empty and unframed.
            ConvertDataBytesToTIPMessage(data);
            base.SendData(data);
        }

        private void SendMessageFormatErrorResponseToTerminal()
        {
            TIPMessageEnvelope response = TIPMessageEnvelope.CreateMessageFormatErrorResponse();
            SendToTerminal(response);
        }

        private byte[] ExtractTIPMessageContent(byte[] bytes)
        {
            // Invalid messages yield null instead of content and are only logged.
            if (!VimTerminalIdentificationMessageValidator.IsValid(bytes))
            {
                logger.Error("TIP message validation failed");
                return null;
            }

            return VimTerminalIdentificationMessageConverter.FromTipMessage(bytes);
        }

        private void ConvertDataBytesToTIPMessage(VimTransportData data)
        {
            byte[] tipBytes = VimTerminalIdentificationMessageConverter.ToTIPMessage(data.Bytes);
            data.Bytes = tipBytes;
        }

        private void SendToTerminal(TIPMessageEnvelope messageEnvelope)
        {
            VimTransportData data = CreateTransportData(messageEnvelope);
            // Goes through the overridden SendData, which adds the prefix.
            SendData(data);
        }

        private VimTransportData CreateTransportData(TIPMessageEnvelope messageEnvelope)
        {
            return new VimTransportData(ConvertToContentBytes(messageEnvelope));
        }

        private byte[] ConvertToContentBytes(TIPMessageEnvelope messageEnvelope)
        {
            return BytesUtil.ConvertStringToUTF8Bytes(new TIPMessageEnvelopeConverter().ToText(messageEnvelope));
        }
    }
}
