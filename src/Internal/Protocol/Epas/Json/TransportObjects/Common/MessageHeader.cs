/*
 * Holds the routing header of a message and can derive a matching response header from it.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    internal class MessageHeader
    {
        public string ProtocolVersion;
        public MessageClass MessageClass;
        public MessageCategory MessageCategory;
        public MessageType MessageType;

        public string ServiceID;
        public string DeviceID;
        public string SaleID;
        public string POIID;

        /// <summary>
        /// Builds a new header that keeps this one's class, category and identifiers and forces
        /// MessageType to Response; ProtocolVersion is not copied and stays null on the result.
        /// Every copied field is a string or an enum.
        /// </summary>
        public MessageHeader CloneAsResponse()
        {
            return new MessageHeader
            {
                MessageClass = MessageClass,
                MessageCategory = MessageCategory,
                MessageType = MessageType.Response,
                ServiceID = ServiceID,
                DeviceID = DeviceID,
                SaleID = SaleID,
                POIID = POIID
            };

        } 
    }
}
