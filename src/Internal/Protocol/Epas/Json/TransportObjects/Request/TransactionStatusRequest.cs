/*
 * Asks for a transaction's status through a MessageReference whose fields are all optional, and
 * can ask for a receipt reprint; AbortRequest shares MessageReference.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    using Common;

    internal class MessageReference {
        public MessageCategory? MessageCategory;
        public string ServiceID;
        public string DeviceID;
        public string SaleID;
        public string POIID;
    }

    internal class TransactionStatusRequest
    {
        public MessageReference MessageReference;
        public bool? ReceiptReprintFlag;
    }
}
