/*
 * Identifies a loyalty account; an unassigned EntryMode reads as Unknown and an unassigned
 * IdentificationType as Customer.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.LoyaltyData
{
    internal class LoyaltyAccountID
    {
        public EntryMode EntryMode;
        public IdentificationType IdentificationType;
        public IdentificationSupport? IdentificationSupport;
        public string LoyaltyID;
    }
}
