/*
 * Builds message headers for outgoing requests. Both public methods first have Create set the
 * class, the type and the category, then fill in the terminal, sale and routing ids. Service and
 * device headers differ in their message class and in whether ServiceID or DeviceID is set.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    internal static class MessageHeaderCreator
    {
        /// <summary>
        /// Create a service request header.
        /// </summary>
        public static MessageHeader CreateServiceRequest(string terminalId, string saleId, 
            string serviceId, MessageCategory messageCategory)
        {
            MessageHeader header = Create(MessageClass.Service, MessageType.Request, messageCategory);
            header.POIID = terminalId;
            header.ServiceID = serviceId;
            header.SaleID = saleId;
            return header;
        }
        
        /// <summary>
        /// Create a device request header.
        /// </summary>
        public static MessageHeader CreateDeviceRequest(string terminalId, string saleId, 
            string deviceId, MessageCategory messageCategory)
        {
            MessageHeader header =  Create(MessageClass.Device, MessageType.Request, messageCategory);
            header.POIID = terminalId;
            header.DeviceID = deviceId;
            header.SaleID = saleId;
            return header;
        }

        /// <summary>
        /// Sets only the class, type and category fields; the caller must fill in the ids, and
        /// ProtocolVersion is never set here.
        /// </summary>
        private static MessageHeader Create(MessageClass messageClass, MessageType messageType,
            MessageCategory messageCategory)
        {
            MessageHeader messageHeader = new MessageHeader();
            messageHeader.MessageClass = messageClass;
            messageHeader.MessageType = messageType;
            messageHeader.MessageCategory = messageCategory;
            return messageHeader;
        }
     }
}
