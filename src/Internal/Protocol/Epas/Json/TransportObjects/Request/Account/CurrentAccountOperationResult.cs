/*
 * Pairs the account operation in progress with the POI transaction identifier it produced.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account
{
    using Common.Account;
    using Common;

    internal class CurrentAccountOperationResult
    {
        public AccountOperation AccountOperation;
        public TransactionIdentificationType POITransactionID;
    }
}
