/*
 * Declares the enumerations shared by the request and response transport objects. Every enum
 * except DetectedCharacter numbers its members from zero in declaration order. Inserting or
 * reordering a member therefore shifts the value of each later one, and a non-nullable field of
 * such a type that is never assigned holds the first member. Several enums repeat member names in
 * a different order, so converting between them has to go by name rather than by casting the
 * number.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    /// <summary>
    /// Common.Account declares a type of the same name; AccountItem writes that one out in full
    /// because it imports both namespaces.
    /// </summary>
    public enum AccountStatus
    {
        Open, Locked, Closed
    }
    public enum AccountType
    {
        Default, Savings, Cheque, CreditCard
    }
    public enum AuthenticationMethod
    {
        ManualPAN, PAN, NoPIN, OfflineCiphered, OfflinePlain, OnlineCiphered, Signature, PAT, Token, RegisteredCustomer
    }
    public enum BarcodeType
    {
        Code128, QRCode
    }
    /// <summary>
    /// The same four names appear in EnvironmentType in a different order: FuelDispenser is 0 here
    /// but 2 there, so convert between them by name.
    /// </summary>
    public enum CardholderActivatedTerminal
    {
        FuelDispenser, AirlineCheckIn, VehicleRental, HotelCheckIn
    }
    /// <summary>
    /// POI is 0 here and 4 in EnvironmentType.
    /// </summary>
    public enum CashierActivatedTerminal
    {
        POI, ECR, SPT
    }
    public enum CharacterHeight
    {
        Single, Double
    }
    public enum CharacterStyle
    {
        Regular, Bold, Italic
    }
    public enum CharacterWidth
    {
        Single, Double
    }
    public enum Color
    {
        Black, White
    }
    public enum CredentialsType
    {
        LO0, LO1, LO2, LO3, User
    }
    /// <summary>
    /// UnattendedPOI is 0 here and 7 in EnvironmentType.
    /// </summary>
    public enum CustomerActivatedTerminal
    {
        UnattendedPOI, Kiosk, SelfCheckout
    }
    /// <summary>
    /// DisplayOutput.Device and InputData.Device are non-nullable, so when unset they read as
    /// CardReader, the value 0.
    /// </summary>
    public enum Device
    {
        CardReader,
        Cash,
        Chipcard,
        CustomerDisplay,
        ElectronicJournalPrinter,
        ErrorLogPrinter,
        Keyboard,
        PrinterBoth,
        PrinterCOPY,
        PrinterJOURNAL,
        PrinterNoCutFirstReceipt,
        PrinterRECEIPT,
        PrinterScanner,
        SecurityKey,
        StoredValue,
        Touchscreen
    }
    /// <summary>
    /// The only enum with explicit values, so its numbers are not positional, and 0, the default of
    /// an unset field, matches no member; casting 89 gives yes and casting 78 gives no.
    /// </summary>
    public enum DetectedCharacter
    {
        enquiry = 5, no = 78, ok = 6, yes = 89, cancel = 24
    }
    public enum DiagnosisType
    {
        FullRequest, BasicRequest
    }
    public enum DocumentQualifier
    {
        CashierReceipt, CustomerReceipt, None, Report, Document
    }
    /// <summary>
    /// Unknown is first, so a non-nullable EntryMode such as LoyaltyAccountID.EntryMode reads as
    /// Unknown when never set.
    /// </summary>
    public enum EntryMode
    {
        Unknown, FileInput, Keyed, RFID, Scanned, Swiped, ICC, FallbackSwiped
    }
    public enum EnvironmentType
    {
        AirlineCheckIn, HotelCheckIn, FuelDispenser, VehicleRental, POI, ECR, SPT, UnattendedPOI, Kiosk, SelfCheckout
    }
    public enum Event
    {
        AbortTransaction, CardTap, CardTerminationAbort, PowerOn, RecoveryCompleted
    }
    /// <summary>
    /// Same members in the same order as TypeCode, so values match one for one; the order is not
    /// alphabetical, giving D2 the value 19 and D5 the value 25.
    /// </summary>
    public enum ExpressionTypeCode
    {
        CA, CC, CD, CF, CG, CI, CK, CL, CM, CN, CO, CP, CX, CZ, D1, D3, D4, D6, D7, D2, D8, D9, R1, R3, R4, D5, S2, S3, S4, S5, S6, S7, US
    }
    public enum ExtensionErrorCondition
    {
        ExtensionNotSupported, NoPairedWallet
    }
    public enum FilterType
    {
        Transaction, POIID, Error
    }
    public enum ForceEntryMode
    {
        AlphaNumericKeyed, ContactlessICC, ContactlessMagstripe, Keyed, Scanned, ICC, Swiped, ManualEntry
    }
    public enum GenericProfile
    {
        Attendant
    }
    public enum IdentificationSupport
    {
        LoyaltySaleOnly, LoyaltyPaymentOnly, Both
    }
    public enum IdentificationType
    {
        Customer, PAN, BackOfficeAccount
    }
    /// <summary>
    /// DisplayOutput.InfoQualify is non-nullable, so an unset one reads as Subsequent.
    /// </summary>
    public enum InfoQualify
    {
        Subsequent, Input, Status
    }
    public enum InputCommand
    {
        GetAlphanumericKeyed, GetAlphanumericKeyedEncrypted, GetAlphanumericKeyedHidden, GetAlphanumericKeyedHiddenEncrypted, GetCardEntry, GetCardEntryEncrypted, GetCardinfo, GetCardinfoEncrypted, GetConfirmation, GetConfirmationEncrypted, GetNumericKeyed, GetNumericKeyedEncrypted, GetFinancialNumericKeyed, GetFinancialNumericKeyedEncrypted, GetOneAlphanumericKeyed, GetOneAlphanumericKeyedEncrypted, GetOneNumericKeyed, GetOneNumericKeyedEncrypted
    }
    public enum LoyaltyHandling
    {
        AllowRedemptionAndAccrual, AllowRedemptionProhibitAccrual, AllowRedemption, ProhibitRedemption
    }
    public enum LoyaltyUnit
    {
        Currency, Percentage, Points
    }
    public enum MenuEntryTag
    {
        EnterID, OKCancel
    }
    /// <summary>
    /// A MessageHeader whose category is never assigned reads as Abort, the value 0.
    /// </summary>
    public enum MessageCategory
    {
        Abort, Admin, CardAcquisition, Diagnosis, Display, EnableService, Event, Input, Login, Logout, Payment, Print, AccountOperationSelection, Reversal, Selection, BalanceInquiry, Reconciliation, TransactionStatus
    }
    public enum MessageClass
    {
        Service, Transaction
    }
    /// <summary>
    /// CloneAsResponse forces Response, while a newly built header defaults to Request.
    /// </summary>
    public enum MessageType
    {
        Request, Response, Notification
    }
    public enum NativeInterface
    {
        native, pcti
    }
    public enum OperationInProgress
    {
        CardAcquisition, PaymentOrLastReversalAbort, InputRequest
    }
    public enum OutputFormat
    {
        Text, XHTML_Basic, Barcode, PredefinedContent
    }
    public enum PaymentInstrumentType
    {
        Card, Cash, Check, LoyaltyCard, OtherCard, StoredValue, Token, Wallet, AlternativePayment
    }
    public enum PaymentType
    {
        Normal, Refund, CashAdvance, CardVerification
    }
    /// <summary>
    /// Values are positional despite the numeric names: _000 through _071 are 0 to 71, then the
    /// gaps begin, so _073 is 72 and _098 is 78.
    /// </summary>
    public enum PredefinedContentReference
    {
        _000, _001, _002, _003, _004, _005, _006, _007, _008, _009, _010, _011, _012, _013, _014, _015, _016, _017, _018, _019, _020, _021, _022, _023, _024, _025, _026, _027, _028, _029, _030, _031, _032, _033, _034, _035, _036, _037, _038, _039, _040, _041, _042, _043, _044, _045, _046, _047, _048, _049, _050, _051, _052, _053, _054, _055, _056, _057, _058, _059, _060, _061, _062, _063, _064, _065, _066, _067, _068, _069, _070, _071, _073, _077, _082, _084, _085, _096, _098
    }
    /// <summary>
    /// PredefinedContent keeps its Language as a string, not as this enum.
    /// </summary>
    public enum PredefinedContentLanguage
    {
        ar, bg, cs, de, el, en, es, fr, hr, hu, it, ja, nl, no, pl, pt, ro, ru, sv, tr, zh
    }
    /// <summary>
    /// MessageHeader.ProtocolVersion is a string, so this enum is not what the header stores.
    /// </summary>
    public enum ProtocolVersion
    {
        Epas_matt1, Epas_matt2, Epas_matt3
    }
    public enum ReconciliationType
    {
        Totals, Global, Local
    }
    public enum ReportType
    {
        Summary, Detailed, List, Diagnosis, Status
    }
    /// <summary>
    /// PrintOutput.ResponseMode is non-nullable, so an unset one reads as PrintEnd.
    /// </summary>
    public enum ResponseMode
    {
        PrintEnd,
        DisplayEnd,
        Immediate
    }
    public enum RetrieveContext
    {
        PaymentInstrument, MobileOS, Authentication, MobileWallet, ProvisioningService, StorageService, REE, ECS, Bootloader, Assets, ExternalDevice, Attestation, FullInventory, CARuntime
    }
    public enum RetrievedItem
    {
        Hardware, HardwareInventory, Firmware, OperatingSystem, SecurityContent, Application, ApplicationInventory
    }
    /// <summary>
    /// ReversalRequest.ReversalReason is non-nullable and defaults to UnableToCompleteSale, not
    /// NoError.
    /// </summary>
    public enum ReversalReason
    {
        UnableToCompleteSale, LocalError, MerchantCancel, NoError, RemoteError, BackOfficeUnreachable, ShopperCancelled
    }
    public enum Service { }
    public enum SignatureType
    {
        ManuallySignedOnCardSlip, DigitizedSignatureCapture, ManualOfflineSignature
    }
    public enum StoredValueAccountType
    {
        FundingOnly, SpendingOnly, FundingAndSpending, Unknown
    }
    public enum TerminalEnvironment
    {
        AttendedPOI, UnattendedPOI, LabelPrinter, ECR, Appended
    }
    /// <summary>
    /// AdminRequest.ServiceIdentification is a plain string rather than this enum.
    /// </summary>
    public enum ServiceIdentification
    {
        PeriodicUpdate, Validate, Test, Cancel, Delete, Version
    }
    public enum InitiatedBy
    {
        Shopper, Merchant
    }
    public enum TokenRequestedType
    {
        Customer, Transaction, Instrument
    }
    public enum TokenRetrievalType
    {
        AlwaysNew, Timestamp
    }
    public enum EnrolmentStatus
    {
        Pending, Success
    }
    public enum TokenErrorCondition
    {
        CardDataError, EWalletRejected, EWalletTechnicalError, ServiceUnavailable, TokenRequestorFraud, TokenSchemeAccepted, TokenSchemeRejected, TokenSchemeTechnicalError
    }
    /// <summary>
    /// _vf_TokenResponse.TokenResult is non-nullable, so an unset result reads as Success.
    /// </summary>
    public enum TokenResult
    {
        Success, Failure
    }
    public enum TrackFormat
    {
        Encoded, Decoded
    }
    public enum TransactionAction
    {
        Start, Stop
    }
    public enum TypeCode
    {
        CA, CC, CD, CF, CG, CI, CK, CL, CM, CN, CO, CP, CX, CZ, D1, D3, D4, D6, D7, D2, D8, D9, R1, R3, R4, D5, S2, S3, S4, S5, S6, S7, US
    }
    public enum MerchantAdviceCode
    {
        NewAccountInformationAvailable, TryAgainLater, DoNotTryAgain, ValidationRequired
    }
    public enum MessageReasonCode
    {
        NotAvailable, Completed, Failure, UserAbort
    }
    public enum OperationResult
    {
        Success, PartialSuccess, Failure
    }
    /// <summary>
    /// PaymentResult.OnlineFlag is a nullable bool, not this enum.
    /// </summary>
    public enum OnlineFlag
    {
        Online, Offline, Forbidden, Required
    }
}
