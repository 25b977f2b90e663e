/*
 * Identifies a transaction by ID and time; the non-nullable TimeStamp holds DateTime.MinValue when
 * unset.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    using System;
    internal class TransactionIdentificationType
    { 
        public string TransactionID;
        public DateTime TimeStamp;
    }
}
