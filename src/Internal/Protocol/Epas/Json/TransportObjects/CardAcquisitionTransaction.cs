/*
 * Card acquisition parameters. Every field is nullable or an array, so any field left unset is
 * dropped from the JSON.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class CardAcquisitionTransaction {
        public string[] AllowedPaymentBrand; //Optional
        public string[] AllowedLoyaltyBrand; //Optional
        public LoyaltyHandling? LoyaltyHandling; //Optional
        public ForceEntryMode[] ForceEntryMode; //Optional
        public bool? ForceCustomerSelectionFlag; //Optional
        public decimal? TotalAmount; //Optional
    }
}
