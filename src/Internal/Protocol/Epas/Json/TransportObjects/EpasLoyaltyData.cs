/*
 * Loyalty data attached to a payment: the card acquisition reference, the loyalty account and a
 * loyalty amount. The account is identified by entry mode, identification type and LoyaltyID.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    internal class LoyaltyAccountID {
        public EntryMode EntryMode;
        public IdentificationType IdentificationType;
        public IdentificationSupport? IdentificationSupport; //Optional
        public string LoyaltyID;
    }

    internal class LoyaltyAmount {
        public LoyaltyUnit? LoyaltyUnit;
        public string Currency;
        /// <summary>
        /// LoyaltyUnit and AmountValue are nullable and omitted when unset; an amount may carry
        /// only a Currency.
        /// </summary>
        public decimal? AmountValue; //Optional
    }

    internal class LoyaltyData {
        public TransactionIdentificationType CardAcquisitionReference;
        public LoyaltyAccountID LoyaltyAccountID; //Optional
        public LoyaltyAmount LoyaltyAmount; //Optional
    }
}
