/*
 * Shared transport enums for the EPAS JSON objects. They cover display and print formatting,
 * devices, entry modes, loyalty, message header fields, payment instruments, terminal capabilities
 * and card data formats. Each member carries an EnumMember value naming the exact text used when a
 * serializer that honors EnumMember writes it as a string, and that text equals the member name.
 * MessageCategory.UnKnown is the single member without an EnumMember value. No member has an
 * explicit number, so underlying values follow declaration order and shift if a member is
 * inserted.
 */
using System.Runtime.Serialization;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    /// <summary>
    /// The centred value is spelled Centred on the wire, so the string must keep exactly that
    /// spelling.
    /// </summary>
    internal enum Alignment
    {
        [EnumMember(Value = "Left")]
        Left,
        [EnumMember(Value = "Right")]
        Right,
        [EnumMember(Value = "Centred")]
        Centred,
        [EnumMember(Value = "Justified")]
        Justified
    }

    /// <summary>
    /// Height of output characters; unlike CharacterWidth, it also offers a half size.
    /// </summary>
    internal enum CharacterHeight
    {
        [EnumMember(Value = "SingleHeight")]
        SingleHeight,
        [EnumMember(Value = "DoubleHeight")]
        DoubleHeight,
        [EnumMember(Value = "HalfHeight")]
        HalfHeight
    }

    /// <summary>
    /// Only one style can be chosen per value, since this is a plain enum and not a set of flags.
    /// </summary>
    internal enum CharacterStyle
    {
        [EnumMember(Value = "Normal")]
        Normal,
        [EnumMember(Value = "Bold")]
        Bold,
        [EnumMember(Value = "Italic")]
        Italic,
        [EnumMember(Value = "Underlined")]
        Underlined
    }
    /// <summary>
    /// Width has only single and double, unlike CharacterHeight, which also offers HalfHeight.
    /// </summary>
    internal enum CharacterWidth
    {
        [EnumMember(Value = "SingleWidth")]
        SingleWidth,
        [EnumMember(Value = "DoubleWidth")]
        DoubleWidth
    }

    /// <summary>
    /// Eight colors, each given by name on the wire rather than by number.
    /// </summary>
    internal enum Color
    {
        [EnumMember(Value = "White")]
        White,
        [EnumMember(Value = "Black")]
        Black,
        [EnumMember(Value = "Red")]
        Red,
        [EnumMember(Value = "Green")]
        Green,
        [EnumMember(Value = "Blue")]
        Blue,
        [EnumMember(Value = "Yellow")]
        Yellow,
        [EnumMember(Value = "Magenta")]
        Magenta,
        [EnumMember(Value = "Cyan")]
        Cyan
    }

    /// <summary>
    /// CashierDisplay, CustomerDisplay, CashierInput and CustomerInput also appear in
    /// SaleCapabilities, but at other positions. For example, casting Device.CashierDisplay, value
    /// 0, to SaleCapabilities gives CashierStatus, so convert between the two by name.
    /// </summary>
    internal enum Device
    {
        [EnumMember(Value = "CashierDisplay")]
        CashierDisplay,
        [EnumMember(Value = "CustomerDisplay")]
        CustomerDisplay,
        [EnumMember(Value = "CashierInput")]
        CashierInput,
        [EnumMember(Value = "CustomerInput")]
        CustomerInput,
        [EnumMember(Value = "BarcodeScanner")]
        BarcodeScanner
    }

    /// <summary>
    /// A captured signature is sent either as an image or as a series of points.
    /// </summary>
    internal enum SignatureType
    {
        [EnumMember(Value = "SignatureImage")]
        SignatureImage,
        [EnumMember(Value = "SignaturePoints")]
        SignaturePoints
    }

    /// <summary>
    /// EntryMode and ForceEntryMode share their first ten members in the same order and differ only
    /// in the last, Mobile here and CheckReader there. A numeric cast between them therefore keeps
    /// the name for the first ten and turns Mobile, value 10, into CheckReader.
    /// </summary>
    internal enum EntryMode
    {
        [EnumMember(Value = "RFID")]
        RFID,
        [EnumMember(Value = "Keyed")]
        Keyed,
        [EnumMember(Value = "Manual")]
        Manual,
        [EnumMember(Value = "File")]
        File,
        [EnumMember(Value = "Scanned")]
        Scanned,
        [EnumMember(Value = "MagStripe")]
        MagStripe,
        [EnumMember(Value = "ICC")]
        ICC,
        [EnumMember(Value = "SynchronousICC")]
        SynchronousICC,
        [EnumMember(Value = "Tapped")]
        Tapped,
        [EnumMember(Value = "Contactless")]
        Contactless,
        [EnumMember(Value = "Mobile")]
        Mobile
    }

    internal enum ForceEntryMode
    {
        [EnumMember(Value = "RFID")]
        RFID,
        [EnumMember(Value = "Keyed")]
        Keyed,
        [EnumMember(Value = "Manual")]
        Manual,
        [EnumMember(Value = "File")]
        File,
        [EnumMember(Value = "Scanned")]
        Scanned,
        [EnumMember(Value = "MagStripe")]
        MagStripe,
        [EnumMember(Value = "ICC")]
        ICC,
        [EnumMember(Value = "SynchronousICC")]
        SynchronousICC,
        [EnumMember(Value = "Tapped")]
        Tapped,
        [EnumMember(Value = "Contactless")]
        Contactless,
        [EnumMember(Value = "CheckReader")]
        CheckReader
    }

    /// <summary>
    /// The three profiles run from Basic to Extended, with underlying values 0 to 2 in that order.
    /// </summary>
    internal enum GenericProfile
    {
        [EnumMember(Value = "Basic")]
        Basic,
        [EnumMember(Value = "Standard")]
        Standard,
        [EnumMember(Value = "Extended")]
        Extended
    }

    /// <summary>
    /// Describes what kind of loyalty card, if any, is used, with NoCard as the first member and so
    /// the default value.
    /// </summary>
    internal enum IdentificationSupport
    {
        [EnumMember(Value = "NoCard")]
        NoCard,
        [EnumMember(Value = "LoyaltyCard")]
        LoyaltyCard,
        [EnumMember(Value = "HybridCard")]
        HybridCard,
        [EnumMember(Value = "LinkedCard")]
        LinkedCard
    }

    /// <summary>
    /// Names how an identifier is given: as a PAN, ISO track 2, barcode, account number or phone
    /// number.
    /// </summary>
    internal enum IdentificationType
    {
        [EnumMember(Value = "PAN")]
        PAN,
        [EnumMember(Value = "ISOTrack2")]
        ISOTrack2,
        [EnumMember(Value = "BarCode")]
        BarCode,
        [EnumMember(Value = "AccountNumber")]
        AccountNumber,
        [EnumMember(Value = "PhoneNumber")]
        PhoneNumber
    }

    /// <summary>
    /// Qualifies what an output or input is for; Receipt, Document and Voucher sit beside status,
    /// error, display and input uses.
    /// </summary>
    internal enum InfoQualify
    {
        [EnumMember(Value = "Status")]
        Status,
        [EnumMember(Value = "Error")]
        Error,
        [EnumMember(Value = "Display")]
        Display,
        [EnumMember(Value = "Input")]
        Input,
        [EnumMember(Value = "POIReplication")]
        POIReplication,
        [EnumMember(Value = "CustomerAssistance")]
        CustomerAssistance,
        [EnumMember(Value = "Receipt")]
        Receipt,
        [EnumMember(Value = "Document")]
        Document,
        [EnumMember(Value = "Voucher")]
        Voucher
    }

    /// <summary>
    /// Five ways loyalty can be handled, from Forbidden to Require.
    /// </summary>
    internal enum LoyaltyHandling
    {
        [EnumMember(Value = "Forbidden")]
        Forbidden,
        [EnumMember(Value = "Processed")]
        Processed,
        [EnumMember(Value = "Allowed")]
        Allowed,
        [EnumMember(Value = "Propose")]
        Propose,
        [EnumMember(Value = "Require")]
        Require
    }

    /// <summary>
    /// A loyalty amount is counted either in points or in money.
    /// </summary>
    internal enum LoyaltyUnit
    {
        [EnumMember(Value = "Point")]
        Point,
        [EnumMember(Value = "Monetary")]
        Monetary
    }

    /// <summary>
    /// Marks whether a menu entry can be picked, is for display only, or opens a submenu.
    /// </summary>
    internal enum MenuEntryTag
    {
        [EnumMember(Value = "Selectable")]
        Selectable,
        [EnumMember(Value = "NonSelectable")]
        NonSelectable,
        [EnumMember(Value = "SubMenu")]
        SubMenu
    }

    /// <summary>
    /// Payment, Reversal and TransactionStatus are the categories the two request creators set.
    /// UnKnown, the last member, is what TransactionRequestCreator puts in the header for a
    /// transaction type it does not map.
    /// </summary>
    internal enum MessageCategory
    {
        [EnumMember(Value = "Abort")]
        Abort,
        [EnumMember(Value = "Admin")]
        Admin,
        [EnumMember(Value = "BalanceInquiry")]
        BalanceInquiry,
        [EnumMember(Value = "CardAcquisition")]
        CardAcquisition,
        [EnumMember(Value = "Diagnosis")]
        Diagnosis,
        [EnumMember(Value = "Display")]
        Display,
        [EnumMember(Value = "EnableService")]
        EnableService,
        [EnumMember(Value = "Event")]
        Event,
        [EnumMember(Value = "GetTotals")]
        GetTotals,
        [EnumMember(Value = "Input")]
        Input,
        [EnumMember(Value = "Login")]
        Login,
        [EnumMember(Value = "Logout")]
        Logout,
        [EnumMember(Value = "Loyalty")]
        Loyalty,
        [EnumMember(Value = "Payment")]
        Payment,
        [EnumMember(Value = "PIN")]
        PIN,
        [EnumMember(Value = "Print")]
        Print,
        [EnumMember(Value = "CardReaderAPDU")]
        CardReaderAPDU,
        [EnumMember(Value = "CardReaderInit")]
        CardReaderInit,
        [EnumMember(Value = "CardReaderPowerOff")]
        CardReaderPowerOff,
        [EnumMember(Value = "Reconciliation")]
        Reconciliation,
        [EnumMember(Value = "Reversal")]
        Reversal,
        [EnumMember(Value = "StoredValue")]
        StoredValue,
        [EnumMember(Value = "TransactionStatus")]
        TransactionStatus,
        [EnumMember(Value = "AccountSelection")]
        AccountSelection,
        [EnumMember(Value = "AccountOperationSelection")]
        AccountOperationSelection, 
        /// <summary>
        /// Has no EnumMember value, so how it is written depends on the serializer's default for
        /// members without one.
        /// </summary>
        UnKnown 
    }

    /// <summary>
    /// Event here has the same name as MessageCategory.Event, but the two belong to separate enums.
    /// </summary>
    internal enum MessageClass
    {
        [EnumMember(Value = "Service")]
        Service,
        [EnumMember(Value = "Device")]
        Device,
        [EnumMember(Value = "Event")]
        Event
    }

    /// <summary>
    /// Whether a message is a request, a response or a notification.
    /// </summary>
    internal enum MessageType
    {       
        [EnumMember(Value = "Request")]
        Request,
        [EnumMember(Value = "Response")]
        Response,
        [EnumMember(Value = "Notification")]
        Notification
    }

    /// <summary>
    /// Names the form an output takes, from a message reference or plain text to XHTML, barcode,
    /// menu entry or signature.
    /// </summary>
    internal enum OutputFormat
    {
        [EnumMember(Value = "MessageRef")]
        MessageRef,
        [EnumMember(Value = "Text")]
        Text,
        [EnumMember(Value = "XHTML")]
        XHTML,
        [EnumMember(Value = "BarCode")]
        BarCode,
        [EnumMember(Value = "MenuEntry")]
        MenuEntry,
        [EnumMember(Value = "Signature")]
        Signature        
    }

    /// <summary>
    /// The kind of payment instrument, with AlternativePayment for anything outside card, check,
    /// mobile, stored value and cash.
    /// </summary>
    internal enum PaymentInstrumentType
    {
        [EnumMember(Value = "Card")]
        Card,
        [EnumMember(Value = "Check")]
        Check,
        [EnumMember(Value = "Mobile")]
        Mobile,
        [EnumMember(Value = "StoredValue")]
        StoredValue,
        [EnumMember(Value = "Cash")]
        Cash,
        [EnumMember(Value = "AlternativePayment")]
        AlternativePayment
    }

    /// <summary>
    /// Seventeen capabilities. MagStripe and ICC share names with EntryMode members but sit at
    /// different positions, 12 and 13 here against 5 and 6 there, so these enums must not be cast
    /// into each other by number.
    /// </summary>
    internal enum SaleCapabilities
    {
        [EnumMember(Value = "CashierStatus")]
        CashierStatus,
        [EnumMember(Value = "CashierError")]
        CashierError,
        [EnumMember(Value = "CashierDisplay")]
        CashierDisplay,
        [EnumMember(Value = "POIReplication")]
        POIReplication,
        [EnumMember(Value = "CashierInput")]
        CashierInput,
        [EnumMember(Value = "CustomerAssistance")]
        CustomerAssistance,
        [EnumMember(Value = "CustomerDisplay")]
        CustomerDisplay,
        [EnumMember(Value = "CustomerError")]
        CustomerError,
        [EnumMember(Value = "CustomerInput")]
        CustomerInput,
        [EnumMember(Value = "PrinterReceipt")]
        PrinterReceipt,
        [EnumMember(Value = "PrinterDocument")]
        PrinterDocument,
        [EnumMember(Value = "PrinterVoucher")]
        PrinterVoucher,
        [EnumMember(Value = "MagStripe")]
        MagStripe,
        [EnumMember(Value = "ICC")]
        ICC,
        [EnumMember(Value = "EMVContactless")]
        EMVContactless,
        [EnumMember(Value = "SignatureCapture")]
        SignatureCapture,
        [EnumMember(Value = "SignatureVerification")]
        SignatureVerification
    }

    /// <summary>
    /// The OneTimeRes string is shorter than PaymentType's OneTimeReservation string, so the two
    /// cannot be swapped by text.
    /// </summary>
    internal enum ServiceProfiles
    {
        [EnumMember(Value = "Synchro")]
        Synchro,
        [EnumMember(Value = "OneTimeRes")]
        OneTimeRes,
        [EnumMember(Value = "Reservation")]
        Reservation,
        [EnumMember(Value = "Loyalty")]
        Loyalty,
        [EnumMember(Value = "StoredValue")]
        StoredValue,
        [EnumMember(Value = "PIN")]
        PIN,
        [EnumMember(Value = "CardReader")]
        CardReader
    }

    /// <summary>
    /// Stored-value account kind, with Other for anything that is not a gift card or phone card.
    /// </summary>
    internal enum StoredValueAccountType
    {
        [EnumMember(Value = "GiftCard")]
        GiftCard,
        [EnumMember(Value = "PhoneCard")]
        PhoneCard,
        [EnumMember(Value = "Other")]
        Other
    }

    /// <summary>
    /// Whether the terminal is attended, semi-attended or unattended.
    /// </summary>
    internal enum TerminalEnvironment
    {
        [EnumMember(Value = "Attended")]
        Attended,
        [EnumMember(Value = "SemiAttended")]
        SemiAttended,
        [EnumMember(Value = "Unattended")]
        Unattended
    }

    /// <summary>
    /// Track formats whose names contain underscores, such as JIS_I and E_13B; the serialized
    /// strings keep those underscores.
    /// </summary>
    internal enum TrackFormat
    {
        [EnumMember(Value = "ISO")]
        ISO,
        [EnumMember(Value = "JIS_I")]
        JIS_I,
        [EnumMember(Value = "JIS_II")]
        JIS_II,
        [EnumMember(Value = "AAMVA")]
        AAMVA,
        [EnumMember(Value = "CMC_7")]
        CMC_7,
        [EnumMember(Value = "E_13B")]
        E_13B
    }

    /// <summary>
    /// Shares its name with System.TypeCode, so code outside this namespace that imports both
    /// System and this namespace must qualify it.
    /// </summary>
    internal enum TypeCode
    {
        [EnumMember(Value = "Personal")]
        Personal,
        [EnumMember(Value = "Company")]
        Company
    }
}
