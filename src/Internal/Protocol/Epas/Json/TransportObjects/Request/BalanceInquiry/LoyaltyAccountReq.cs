/*
 * Identifies a loyalty account for a balance inquiry, optionally referring back to an earlier card
 * acquisition.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.BalanceInquiry {
    using Common;
    using Common.LoyaltyData;

    internal class LoyaltyAccountReq {
        public TransactionIdentificationType CardAcquisitionReference;
        public LoyaltyAccountID LoyaltyAccountID;
    }
}
