/*
 * Header shared by every request and response. It names the class, category and type, plus the
 * ServiceID or DeviceID, SaleID and POIID.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    internal class MessageHeader {
        public string ProtocolVersion;
        public MessageClass MessageClass;
        public MessageCategory MessageCategory;
        public MessageType MessageType;
        public string ServiceID;
        public string DeviceID;
        public string SaleID;
        public string POIID;

        /// <summary>
        /// Copies every field except ProtocolVersion, which stays null and is dropped from the
        /// JSON, and sets the type to Response. For example, a Device Input Request header becomes
        /// a Device Input Response with the same IDs.
        /// </summary>
        public MessageHeader CloneAsResponse() {
            return new MessageHeader {
                MessageClass = MessageClass,
                MessageCategory = MessageCategory,
                MessageType = TransportObjects.MessageType.Response,
                ServiceID = ServiceID,
                DeviceID = DeviceID,
                SaleID = SaleID,
                POIID = POIID
            };
        }
    }
}
