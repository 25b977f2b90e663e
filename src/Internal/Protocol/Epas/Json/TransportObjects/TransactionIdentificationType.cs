/*
 * Transaction ID with a timestamp; the timestamp is non-nullable, so it is always serialised.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    internal class TransactionIdentificationType {
        public string TransactionID;
        public DateTime TimeStamp;
    }
}
