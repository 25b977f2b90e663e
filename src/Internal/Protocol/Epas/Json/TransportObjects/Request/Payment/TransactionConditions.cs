/*
 * Constrains a payment by allowed brands and acquirers, debit preference, loyalty handling,
 * customer language, online or offline forcing and entry modes.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Payment
{
    using Common;
    internal class TransactionConditions
    {
        /// <summary>
        /// Arrays and flags are nullable, so each condition can be left out.
        /// </summary>
        public string[] AllowedPaymentBrand;
        public string[] AcquirerID;

        public bool? DebitPreferredFlag;
        public string[] AllowedLoyaltyBrand;
        public LoyaltyHandling? LoyaltyHandling;
        public string CustomerLanguage;
        public bool? ForceOnlineFlag;

        public bool? _vf_ForceOfflineFlag;

        public ForceEntryMode[] ForceEntryMode;
        public string MerchantCategoryCode;
    }
}
