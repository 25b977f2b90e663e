/*
 * Shared response classes. Response is the outcome block that every body embeds: a required
 * Result, plus an optional ErrorCondition and additional text. The other classes are response
 * bodies for admin, account operation selection, account selection, balance inquiry, card
 * acquisition, diagnosis, display and enable-service. Each pairs a required Response with
 * body-specific data.
 */
using Newtonsoft.Json;
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class AdminResponse
    {
        /// <summary>
        /// Admin responses carry only the outcome.
        /// </summary>
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class AccountOperationSelectionResponse
    {
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        /// <summary>
        /// Both account selection bodies require the selected sale account id.
        /// </summary>
        [JsonProperty(PropertyName = "SaleAccountID", Required = Required.Always)]
        public SaleAccountID SaleAccountID;

        /// <summary>
        /// Required operation data, as defined in the account-request transport classes.
        /// </summary>
        [JsonProperty(PropertyName = "AccountOperationData", Required = Required.Always)]
        public AccountOperationData AccountOperationData;
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class AccountSelectionResponse
    {
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        [JsonProperty(PropertyName = "SaleAccountID", Required = Required.Always)]
        public SaleAccountID SaleAccountID;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class BalanceInquiryResponse
    {
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        /// <summary>
        /// Payment and loyalty account status are both optional, so one inquiry can return either
        /// one, both or neither.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentAccountStatus")]
        public PaymentAccountStatus PaymentAccountStatus;

        [JsonProperty(PropertyName = "LoyaltyAccountStatus")]
        public LoyaltyAccountStatus LoyaltyAccountStatus;
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class LoyaltyAccountStatus
    {
        /// <summary>
        /// Required account of the loyalty status.
        /// </summary>
        [JsonProperty(PropertyName = "LoyaltyAccount", Required = Required.Always)]
        public LoyaltyAccount LoyaltyAccount;

        /// <summary>
        /// Optional balance, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "CurrentBalance", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? CurrentBalance;

        [JsonProperty(PropertyName = "LoyaltyUnit", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(EpasCodeTransportConverter<LoyaltyUnit>))]
        public LoyaltyUnit LoyaltyUnit;

        [JsonProperty(PropertyName = "Currency", NullValueHandling = NullValueHandling.Ignore)]
        public string Currency;
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class PaymentAccountStatus
    {
        /// <summary>
        /// Required instrument data of the payment account status.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentInstrumentData", Required = Required.Always)]
        public PaymentInstrumentData PaymentInstrumentData;

        /// <summary>
        /// Optional balance and currency, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "CurrentBalance", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? CurrentBalance;

        [JsonProperty(PropertyName = "Currency", NullValueHandling = NullValueHandling.Ignore)]
        public string Currency;

        /// <summary>
        /// Optional acquirer data, whose own members are mostly required when present.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentAcquirerData", NullValueHandling = NullValueHandling.Ignore)]
        public PaymentAcquirerData PaymentAcquirerData;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class CardAcquisitionResponse
    {
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        /// <summary>
        /// Apart from Response, every card acquisition member is optional.
        /// </summary>
        [JsonProperty(PropertyName = "SaleData")]
        public SaleData SaleData;

        [JsonProperty(PropertyName = "POIData")]
        public POIData POIData;

        /// <summary>
        /// Brand names are kept as raw strings.
        /// </summary>
        [JsonProperty(PropertyName = "PaymentBrand")]
        public string[] PaymentBrand;

        [JsonProperty(PropertyName = "PaymentInstrumentData")]
        public PaymentInstrumentData PaymentInstrumentData;

        /// <summary>
        /// Array, because acquisition can find several loyalty accounts.
        /// </summary>
        [JsonProperty(PropertyName = "LoyaltyAccount")]
        public LoyaltyAccount[] LoyaltyAccount;

        /// <summary>
        /// The JSON names Token and TokenResponse are mapped to the _vf_ arrays, the same way as in
        /// the payment response.
        /// </summary>
        [JsonProperty(PropertyName = "Token", NullValueHandling = NullValueHandling.Ignore)]
        public _vf_Token[] _vf_Token;

        [JsonProperty(PropertyName = "TokenResponse", NullValueHandling = NullValueHandling.Ignore)]
        public _vf_TokenResponse[] _vf_TokenResponse;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class Response
    {
        /// <summary>
        /// Required result code; every response body relies on it.
        /// </summary>
        [JsonProperty(PropertyName = "Result", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<Result>))]
        public Result Result;

        /// <summary>
        /// Nullable, so a response without an error carries no ErrorCondition member.
        /// </summary>
        [JsonProperty(PropertyName = "ErrorCondition", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(EpasCodeTransportConverter<ErrorCondition>))]
        public ErrorCondition? ErrorCondition;

        /// <summary>
        /// Optional free text, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "AdditionalResponse", NullValueHandling = NullValueHandling.Ignore)]
        public string AdditionalResponse;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class DiagnosisResponse
    {
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;

        /// <summary>
        /// Sale ids known to the terminal, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "LoggedSaleID", NullValueHandling = NullValueHandling.Ignore)]
        public string[] LoggedSaleID;

        /// <summary>
        /// Required status block, the same POIStatus class used in login responses.
        /// </summary>
        [JsonProperty(PropertyName = "POIStatus", Required = Required.Always)]
        public POIStatus POIStatus;

        /// <summary>
        /// Per-acquirer host status. Each entry requires an acquirer id and a reachability flag.
        /// </summary>
        [JsonProperty(PropertyName = "HostStatus")]
        public HostStatus[] HostStatus;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class HostStatus
    {
        [JsonProperty(PropertyName = "AcquirerID", Required = Required.Always)]
        public string AcquirerID;
        
        /// <summary>
        /// Nullable type, but required on read, so a missing or null flag fails deserialization.
        /// </summary>
        [JsonProperty(PropertyName = "IsReachableFlag", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? IsReachableFlag;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class DisplayResponse
    {
        /// <summary>
        /// Required array with one OutputResult per output.
        /// </summary>
        [JsonProperty(PropertyName = "OutputResult", Required = Required.Always)]
        public OutputResult[] OutputResult;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class OutputResult
    {
        /// <summary>
        /// Device, qualifier and Response are all required for each output result.
        /// </summary>
        [JsonProperty(PropertyName = "Device", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<Device>))]
        public Device Device;

        [JsonProperty(PropertyName = "InfoQualify", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<InfoQualify>))]
        public InfoQualify InfoQualify;

        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class EnableServiceResponse
    {
        /// <summary>
        /// Enable-service responses carry only the outcome.
        /// </summary>
        [JsonProperty(PropertyName = "Response", Required = Required.Always)]
        public Response Response;
    }
}
