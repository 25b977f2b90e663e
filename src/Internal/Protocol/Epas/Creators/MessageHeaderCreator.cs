/*
 * Builds request headers for the two message classes the creators use, service and device. Both
 * kinds set the message type to Request, the given category, POIID from the terminal id and SaleID
 * from the sale id. They differ only in which id field is filled.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators
{
    static class MessageHeaderCreator
    {
        public static MessageHeader CreateServiceRequest(
            string terminalId,
            string saleId,
            string serviceId,
            MessageCategory messageCategory)
        {
            // Service headers fill ServiceID and leave DeviceID unset.
            var messageHeader = Create(MessageClass.Service, MessageType.Request, messageCategory);
            messageHeader.POIID = terminalId;
            messageHeader.ServiceID = serviceId;
            messageHeader.SaleID = saleId;
            return messageHeader;
        }

        public static MessageHeader CreateDeviceRequest(
            string terminalId,
            string saleId,
            string deviceId,
            MessageCategory messageCategory)
        {
            // Device headers fill DeviceID and leave ServiceID unset.
            var messageHeader = Create(MessageClass.Device, MessageType.Request, messageCategory);
            messageHeader.POIID = terminalId;
            messageHeader.DeviceID = deviceId;
            messageHeader.SaleID = saleId;
            return messageHeader;
        }

        /// <summary>
        /// Shared base for both header kinds; it sets none of the id fields and no ProtocolVersion.
        /// </summary>
        private static MessageHeader Create(
            MessageClass messageClass,
            MessageType messageType,
            MessageCategory messageCategory)
        {
            return new MessageHeader
            {
                MessageClass = messageClass,
                MessageType = messageType,
                MessageCategory = messageCategory
            };
        }
    }
}
