/*
 * Links a loyalty account and amount to an earlier card acquisition through its transaction
 * identification.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.LoyaltyData
{
    internal class LoyaltyData
    {
        public TransactionIdentificationType CardAcquisitionReference;
        public LoyaltyAccountID LoyaltyAccountID;
        public LoyaltyAmount LoyaltyAmount;
    }
}
