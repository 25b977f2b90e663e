/*
 * Restricts card acquisition to allowed payment and loyalty brands and entry modes, with optional
 * loyalty handling and a customer selection flag; every field may be null.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.CardAcquisition
{
    using Common;
    internal class CardAcquisitionTransaction
    {
        public string[] AllowedPaymentBrand;
        public string[] AllowedLoyaltyBrand;
        public LoyaltyHandling? LoyaltyHandling;
        public ForceEntryMode[] ForceEntryMode;
        public bool? ForceCustomerSelectionFlag;
        
    }
}
