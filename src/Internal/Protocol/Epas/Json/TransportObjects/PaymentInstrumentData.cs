/*
 * The payment instrument used: its type plus optional card, check, mobile,
 * _vf_AlternativePaymentData or stored value data. Card and mobile data each have a sensitive
 * sub-object. That sub-object holds the PAN, track data, MSISDN, IMSI or IMEI, next to the masked
 * forms kept on the parent. TrackData and the coordinate types are shared helpers.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    internal class PaymentInstrumentData {
        /// <summary>
        /// Non-nullable enum, so it is always written, even when no value was set.
        /// </summary>
        public PaymentInstrumentType PaymentInstrumentType;
        public CardData CardData; //Optional
        public CheckData CheckData; //Optional
        public MobileData MobileData; //Optional
        public _vf_AlternativePaymentData _vf_AlternativePaymentData; //Optional
        public StoredValueAccountID StoredValueAccountID; //Optional

    }

    internal class CardData {
        public string PaymentBrand;
        public string MaskedPAN; //Optional
        /// <summary>
        /// EntryMode is nullable here and omitted when unset, unlike the EntryMode fields further
        /// down.
        /// </summary>
        public EntryMode? EntryMode; //Optional
        public int? CardCountryCode; //Optional
        public SensitiveCardData SensitiveCardData; //Optional
    }

    internal class CheckData {
        public string BankID;
        public string AccountNumber;
        public string CheckNumber;
        public TrackData TrackData; //Optional
        public string CheckCardNumber; //Optional
        public TypeCode? TypeCode; //Optional
        public string Country; //Optional
    }

    internal class MobileData {
        public string MobileCountryCode;
        public string MobileNetworkCode;
        public string MaskedMSISDN; //Optional
        public Geolocation Geolocation; //Optional
        public SensitiveMobileData SensitiveMobileData; //Optional
    }

    /// <summary>
    /// SensitiveCardData and SensitiveMobileData are serialised like every other field whenever
    /// they are set.
    /// </summary>
    internal class SensitiveCardData {
        public string PAN;
        public string CardSeqNumb; //Optional
        public string ExpiryDate; //Optional
        public TrackData[] TrackData; //Optional
    }

    internal class SensitiveMobileData {
        public string MSISDN;
        public string IMSI; //Optional
        public string IMEI; //Optional
    }

    internal class _vf_AlternativePaymentData {
        public string AlternativePaymentBrand;
        /// <summary>
        /// Although marked optional, this enum is non-nullable, so it is always written, using the
        /// enum's default when unset.
        /// </summary>
        public EntryMode EntryMode; //Optional
        public TransactionIdentificationType ProviderTransactionID; //Optional
    }

    internal class StoredValueAccountID {
        public StoredValueAccountType StoredValueAccountType;
        public string StoredValueProvider; //Optional
        public string OwnerName; //Optional
        public string ExpiryDate; //Optional
        /// <summary>
        /// EntryMode and IdentificationType are non-nullable despite the Optional marks, so both
        /// always appear in the JSON.
        /// </summary>
        public EntryMode EntryMode; //Optional
        public IdentificationType IdentificationType; //Optional
        public string StoredValueID; //Optional
    }

    internal class TrackData {
        /// <summary>
        /// All three fields can be null, so a TrackData with nothing set serialises as {}.
        /// </summary>
        public int? TrackNumb; //Optional
        public TrackFormat? TrackFormat; //Optional
        public string TrackValue; //Optional
    }

    internal class Geolocation {
        /// <summary>
        /// Coordinates are carried as strings, not numbers.
        /// </summary>
        public GeographicCoordinates GeographicCoordinates;
        public UTMCoordinates UTMCoordinates;
    }

    internal class GeographicCoordinates {
        public string Latitude;
        public string Longitude;
    }

    internal class UTMCoordinates {
        public string UTMZone;
        public string UTMEastward;
        public string UTMNorthward; //Optional
    }
}
