/*
 * Transport classes for a payment response. EpasPaymentResponse requires Response and
 * PaymentResult. Sale data, POI data, loyalty results and token arrays are optional. PaymentResult
 * requires instrument data, AmountsResp and OnlineFlag, and may add currency conversions, acquirer
 * data and receipts. Most monetary values are nullable decimals, so an amount the terminal did not
 * send stays null instead of becoming zero. Loyalty results carry account, balance, amount,
 * acquirer data and optional rebates.
 */
using Newtonsoft.Json;
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class AmountsResp
    {
        /// <summary>
        /// Every amount here is optional; null means the terminal sent no value, which is distinct
        /// from 0.
        /// </summary>
        [JsonProperty(PropertyName = "AuthorizedAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? AuthorizedAmount;

        [JsonProperty(PropertyName = "TotalRebatesAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? TotalRebatesAmount;

        [JsonProperty(PropertyName = "TotalFeesAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? TotalFeesAmount;

        /// <summary>
        /// Cash-back and tip amounts are reported separately from the authorized amount.
        /// </summary>
        [JsonProperty(PropertyName = "CashBackAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? CashBackAmount;

        [JsonProperty(PropertyName = "TipAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? TipAmount;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class ConvertedAmount
    {
        /// <summary>
        /// Amount after conversion, with its currency and the foreign amount, each optional.
        /// </summary>
        [JsonProperty(PropertyName = "AmountValue", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? AmountValue;

        [JsonProperty(PropertyName = "Currency", NullValueHandling = NullValueHandling.Ignore)]
        public String Currency;

        [JsonProperty(PropertyName = "ForeignAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? ForeignAmount;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class CurrencyConversion
    {
        /// <summary>
        /// No null handling is set, so a null ConvertedAmount follows the serializer's default.
        /// </summary>
        [JsonProperty(PropertyName = "ConvertedAmount")]
        public ConvertedAmount ConvertedAmount;

        /// <summary>
        /// Optional declaration text that accompanies the conversion.
        /// </summary>
        [JsonProperty(PropertyName = "Declaration", NullValueHandling = NullValueHandling.Ignore)]
        public String Declaration;
    }
    

    [JsonObject(MemberSerialization.OptIn)]
    internal class EpasPaymentResponse
    {
        /// <summary>
        /// Required outcome, shared with every other response body.
        /// </summary>
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        /// <summary>
        /// Sale and POI data are optional blocks with no null settings of their own.
        /// </summary>
        [JsonProperty(PropertyName = "SaleData")]
        public SaleData SaleData;

        [JsonProperty(PropertyName = "POIData")]
        public POIData POIData;

        /// <summary>
        /// Required on read: a payment response without PaymentResult fails deserialization.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentResult", Required = Required.Always)]
        public EpasPaymentResult PaymentResult;

        /// <summary>
        /// Array of loyalty results. Each entry requires account, balance, amount and acquirer
        /// data.
        /// </summary>
        [JsonProperty(PropertyName = "LoyaltyResult")]
        public LoyaltyResult[] LoyaltyResult;

        /// <summary>
        /// The JSON names Token and TokenResponse are mapped to the _vf_ arrays and left out when
        /// null.
        /// </summary>
        [JsonProperty(PropertyName = "Token", NullValueHandling = NullValueHandling.Ignore)]
        public _vf_Token[] _vf_Token;

        [JsonProperty(PropertyName = "TokenResponse", NullValueHandling = NullValueHandling.Ignore)]
        public _vf_TokenResponse[] _vf_TokenResponse;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class EpasPaymentResult
    {
        /// <summary>
        /// Nullable enum code, left out when absent.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentType", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(EpasCodeTransportConverter<PaymentType>))]
        public PaymentType? PaymentType;

        /// <summary>
        /// Required description of the instrument used to pay.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentInstrumentData", Required = Required.Always)]
        public PaymentInstrumentData PaymentInstrumentData;

        /// <summary>
        /// Required amounts block, although every amount inside it is optional.
        /// </summary>
        [JsonProperty(PropertyName = "AmountsResp", Required = Required.Always)]
        public AmountsResp AmountsResp;

        /// <summary>
        /// Array, because a response may carry more than one conversion entry.
        /// </summary>
        [JsonProperty(PropertyName = "CurrencyConversion", NullValueHandling = NullValueHandling.Ignore)]
        public CurrencyConversion[] CurrencyConversion;

        [JsonProperty(PropertyName = "MerchantOverrideFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? MerchantOverrideFlag;

        [JsonProperty(PropertyName = "CustomerLanguage", NullValueHandling = NullValueHandling.Ignore)]
        public String CustomerLanguage;

        /// <summary>
        /// Required.Always means incoming JSON must contain this flag with a non-null value, even
        /// though the field type is nullable.
        /// </summary>
        [JsonProperty(PropertyName = "OnlineFlag", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? OnlineFlag;

        /// <summary>
        /// Nullable enum code for how the cardholder was verified; left out when absent.
        /// </summary>
        [JsonProperty(PropertyName = "AuthenticationMethod", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(EpasCodeTransportConverter<AuthenticationMethod>))]
        public AuthenticationMethod? AuthenticationMethod;

        /// <summary>
        /// Allowed products are kept as raw strings.
        /// </summary>
        [JsonProperty(PropertyName = "AllowedProduct", NullValueHandling = NullValueHandling.Ignore)]
        public string[] AllowedProduct;

        /// <summary>
        /// Optional here, but when present its acquirer, merchant, transaction id, approval code
        /// and host reconciliation id are all required.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentAcquirerData", NullValueHandling = NullValueHandling.Ignore)]
        public PaymentAcquirerData PaymentAcquirerData;

        /// <summary>
        /// Receipts, one per document qualifier, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentReceipt", NullValueHandling = NullValueHandling.Ignore)]
        public PaymentReceipt[] PaymentReceipt;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class LoyaltyAccount
    {
        /// <summary>
        /// Required account identifier. The Ignore setting only affects writing, so on read a null
        /// value still fails.
        /// </summary>
        [JsonProperty(PropertyName = "LoyaltyAccountID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public LoyaltyAccountID LoyaltyAccountID;

        [JsonProperty(PropertyName = "LoyaltyBrand", NullValueHandling = NullValueHandling.Ignore)]
        public string LoyaltyBrand;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class LoyaltyAcquirerData
    {
        /// <summary>
        /// All four acquirer members are required strings or identifiers on read.
        /// </summary>
        [JsonProperty(PropertyName = "LoyaltyAcquirerID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string LoyaltyAcquirerID;

        [JsonProperty(PropertyName = "ApprovalCode", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string ApprovalCode;

        /// <summary>
        /// Loyalty transaction id, using the same identification type as the other transaction
        /// references.
        /// </summary>
        [JsonProperty(PropertyName = "LoyaltyTransactionID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public TransactionIdentificationType LoyaltyTransactionID;

        [JsonProperty(PropertyName = "HostReconciliationID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string HostReconciliationID;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class LoyaltyResult
    {
        [JsonProperty(PropertyName = "LoyaltyAccount", Required = Required.Always)]
        public LoyaltyAccount LoyaltyAccount;

        /// <summary>
        /// Nullable type, but Required.Always makes a missing or null balance a deserialization
        /// error.
        /// </summary>
        [JsonProperty(PropertyName = "CurrentBalance", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public decimal? CurrentBalance;

        /// <summary>
        /// Required loyalty amount for this result.
        /// </summary>
        [JsonProperty(PropertyName = "LoyaltyAmount", Required = Required.Always)]
        public LoyaltyAmount LoyaltyAmount;

        [JsonProperty(PropertyName = "LoyaltyAcquirerData", Required = Required.Always)]
        public LoyaltyAcquirerData LoyaltyAcquirerData;

        /// <summary>
        /// Optional rebate block, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "Rebates", NullValueHandling = NullValueHandling.Ignore)]
        public Rebates Rebates;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class PaymentAcquirerData
    {
        /// <summary>
        /// Acquirer, merchant, transaction id, approval code and host reconciliation id are
        /// required; AcquirerPOIID is the only optional member.
        /// </summary>
        [JsonProperty(PropertyName = "AcquirerID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string AcquirerID;

        [JsonProperty(PropertyName = "MerchantID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string MerchantID;

        [JsonProperty(PropertyName = "AcquirerPOIID", NullValueHandling = NullValueHandling.Ignore)]
        public string AcquirerPOIID;

        [JsonProperty(PropertyName = "AcquirerTransactionID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public TransactionIdentificationType AcquirerTransactionID;

        [JsonProperty(PropertyName = "ApprovalCode", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string ApprovalCode;

        [JsonProperty(PropertyName = "HostReconciliationID", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string HostReconciliationID;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class PaymentReceipt
    {
        /// <summary>
        /// Required code that says which document this receipt is.
        /// </summary>
        [JsonProperty(PropertyName = "DocumentQualifier", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<DocumentQualifier>))]
        public DocumentQualifier DocumentQualifier;

        /// <summary>
        /// Nullable flags; null means the terminal did not state them.
        /// </summary>
        [JsonProperty(PropertyName = "IntegratedPrintFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? IntegratedPrintFlag;

        [JsonProperty(PropertyName = "RequiredSignatureFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? RequiredSignatureFlag;
        
        /// <summary>
        /// Required receipt content.
        /// </summary>
        [JsonProperty(PropertyName = "OutputContent", Required = Required.Always)]
        public OutputContent OutputContent;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class POIData
    {
        /// <summary>
        /// Required terminal transaction identifier whenever POIData is present.
        /// </summary>
        [JsonProperty(PropertyName = "POITransactionID", Required = Required.Always)]
        public TransactionIdentificationType POITransactionID;

        /// <summary>
        /// Optional POI reconciliation id, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "POIReconciliationID", NullValueHandling = NullValueHandling.Ignore)]
        public string POIReconciliationID;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class Rebates
    {
        /// <summary>
        /// The total rebate is kept as text, not as a decimal like the other amounts.
        /// </summary>
        [JsonProperty(PropertyName = "TotalRebate", NullValueHandling = NullValueHandling.Ignore)]
        public string TotalRebate;

        [JsonProperty(PropertyName = "RebateLabel", NullValueHandling = NullValueHandling.Ignore)]
        public string RebateLabel;

        /// <summary>
        /// Per-item rebates, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "SaleItemRebate", NullValueHandling = NullValueHandling.Ignore)]
        public SaleItemRebate[] SaleItemRebate;
    }
    

    [JsonObject(MemberSerialization.OptIn)]
    internal class SaleItemRebate
    {
        /// <summary>
        /// Every member of an item rebate is optional and nullable, so any subset may be present.
        /// </summary>
        [JsonProperty(PropertyName = "ItemID", NullValueHandling = NullValueHandling.Ignore)]
        public int? ItemID;

        [JsonProperty(PropertyName = "ProductCode", NullValueHandling = NullValueHandling.Ignore)]
        public string ProductCode;

        /// <summary>
        /// Nullable enum code for the unit in which Quantity is given.
        /// </summary>
        [JsonProperty(PropertyName = "UnitOfMeasure", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(EpasCodeTransportConverter<UnitOfMeasure>))]
        public UnitOfMeasure? UnitOfMeasure;
        
        /// <summary>
        /// Quantity and item amount are decimals, so fractional quantities keep their exact value.
        /// </summary>
        [JsonProperty(PropertyName = "Quantity", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Quantity;

        [JsonProperty(PropertyName = "ItemAmount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? ItemAmount;

        [JsonProperty(PropertyName = "RebateLabel", NullValueHandling = NullValueHandling.Ignore)]
        public string RebateLabel;
    }
}
