/*
 * Models the payment instrument used for a transaction. PaymentInstrumentData names the instrument
 * type and offers one optional slot per family, namely card, check, mobile, alternative payment
 * and stored value, each with its own nested detail types. Masked or protected values sit on the
 * family records, while full values live in separate Sensitive records, so the two can be handled
 * apart.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common {
    internal class CardData {
        public string PaymentBrand;
        public string MaskedPAN;
        public EntryMode? EntryMode;
        public int? CardCountryCode;
        /// <summary>
        /// Full PAN, sequence number, expiry and tracks are kept here, apart from MaskedPAN.
        /// </summary>
        public SensitiveCardData SensitiveCardData;
    }
    internal class CheckData {
        public string BankID;
        public string AccountNumber;
        public string CheckNumber;
        /// <summary>
        /// A single TrackData here, whereas SensitiveCardData holds an array of them.
        /// </summary>
        public TrackData TrackData;
        public string CheckCardNumber;
        public TypeCode? TypeCode;
        public string Country;
    }
    internal class GeographicCoordinates {
        public string Latitude;
        public string Longitude;
    }
    internal class Geolocation {
        public GeographicCoordinates GeographicCoordinates;
        public UTMCoordinates UTMCoordinates;
    }
    internal class MobileData {
        public string MobileCountryCode;
        public string MobileNetworkCode;
        public string MaskedMSISDN;
        public Geolocation Geolocation;
        public string ProtectedMobileData;
        /// <summary>
        /// MSISDN, IMSI and IMEI are kept here, apart from MaskedMSISDN.
        /// </summary>
        public SensitiveMobileData SensitiveMobileData;
    }
    internal class PaymentInstrumentData
    {
        /// <summary>
        /// Defaults to Card when unassigned; nothing in the class ties it to which slot is filled.
        /// </summary>
        public PaymentInstrumentType PaymentInstrumentType;
        public CardData CardData;
        public CheckData CheckData;
        public MobileData MobileData;
        public _vf_AlternativePaymentData _vf_AlternativePaymentData;
        public StoredValueAccountID StoredValueAccountID;
    }

    internal class SensitiveCardData
    {
        public string PAN;
        public string CardSeqNumb;
        public string ExpiryDate;
        public TrackData[] TrackData;
    }
    internal class SensitiveMobileData {
        public string MSISDN;
        public string IMSI;
        public string IMEI;
    }
    internal class StoredValueAccountID
    {
        /// <summary>
        /// The non-nullable enums here default to FundingOnly, Unknown and Customer when unset.
        /// </summary>
        public StoredValueAccountType StoredValueAccountType;
        public string StoredValueProvider;
        public string OwnerName;
        public string ExpiryDate;
        public EntryMode EntryMode;
        public IdentificationType IdentificationType;
        public string StoredValueID;
    }
    internal class TrackData {
        public int? TrackNumb;
        public TrackFormat? TrackFormat;
        public string TrackValue;
    }
    internal class UTMCoordinates {
        public string UTMZone;
        public string UTMEastward;
        public string UTMNorthward;
    }
    internal class _vf_AlternativePaymentData
    {
        public string AlternativePaymentBrand;
        public EntryMode EntryMode;
        public TransactionIdentificationType ProviderTransactionID;
    }
}
