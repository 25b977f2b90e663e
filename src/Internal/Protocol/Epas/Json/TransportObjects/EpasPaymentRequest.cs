/*
 * TransactionConditions carries the limits an ECR can place on a payment. These cover allowed
 * payment and loyalty brands, acquirers, the debit, online and offline preferences, forced entry
 * modes, the merchant category and extra approval-screen text. Scalar options are nullable and
 * left out when null, so the terminal sees only the conditions that were set. The array fields
 * without a null setting follow the serializer's default.
 */
using Newtonsoft.Json;
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class TransactionConditions
    {
        /// <summary>
        /// The brand, acquirer and loyalty-brand arrays have no per-property null handling, so a
        /// null array follows the serializer's default.
        /// </summary>
        [JsonProperty(PropertyName = "AllowedPaymentBrand")]
        public string[] AllowedPaymentBrand;

        [JsonProperty(PropertyName = "AcquirerID")]
        public string[] AcquirerID;

        /// <summary>
        /// Nullable so that an unset preference is omitted instead of being sent as false.
        /// </summary>
        [JsonProperty(PropertyName = "DebitPreferredFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? DebitPreferredFlag;

        [JsonProperty(PropertyName = "AllowedLoyaltyBrand")]
        public string[] AllowedLoyaltyBrand;

        /// <summary>
        /// Nullable enum code, left out when no loyalty handling is requested.
        /// </summary>
        [JsonProperty(PropertyName = "LoyaltyHandling", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(EpasCodeTransportConverter<LoyaltyHandling>))]
        public LoyaltyHandling? LoyaltyHandling;

        [JsonProperty(PropertyName = "CustomerLanguage", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerLanguage;

        [JsonProperty(PropertyName = "ForceOnlineFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? ForceOnlineFlag;

        /// <summary>
        /// The JSON name ForceOfflineFlag is mapped to _vf_ForceOfflineFlag.
        /// </summary>
        [JsonProperty(PropertyName = "ForceOfflineFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? _vf_ForceOfflineFlag;

        /// <summary>
        /// Array of forced entry modes, with no per-property null handling.
        /// </summary>
        [JsonProperty(PropertyName = "ForceEntryMode")]
        public ForceEntryMode[] ForceEntryMode;

        [JsonProperty(PropertyName = "MerchantCategoryCode", NullValueHandling = NullValueHandling.Ignore)]
        public string MerchantCategoryCode;

        /// <summary>
        /// The JSON name ApprovalScreenAdditions is mapped to the _vf_ApprovalScreenAdditions
        /// field, which is left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "ApprovalScreenAdditions", NullValueHandling = NullValueHandling.Ignore)]
        public _vf_ApprovalScreenAdditions _vf_ApprovalScreenAdditions;
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class _vf_ApprovalScreenAdditions
    {
        /// <summary>
        /// The JSON name OutputText is mapped to a DisplayOutput array, so the display classes are
        /// reused for the approval-screen text.
        /// </summary>
        [JsonProperty(PropertyName = "OutputText")]
        public DisplayOutput[] DisplayOutput;
    }
}
