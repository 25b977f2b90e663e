/*
 * Transport enums for payment requests: the payment type, units of measure for sale items, and a
 * paid status for items, each serialized through an EnumMember value equal to its member name.
 */
using System.Runtime.Serialization;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Payment
{
    /// <summary>
    /// SetPaymentType produces only Normal, Refund, OneTimeReservation and Completion; the other
    /// five members are not produced by it.
    /// </summary>
    internal enum PaymentType
    {
        [EnumMember(Value = "Normal")]
        Normal,
        [EnumMember(Value = "Refund")]
        Refund,
        [EnumMember(Value = "OneTimeReservation")]
        OneTimeReservation,
        [EnumMember(Value = "FirstReservation")]
        FirstReservation,
        [EnumMember(Value = "UpdateReservation")]
        UpdateReservation,
        [EnumMember(Value = "Completion")]
        Completion,
        [EnumMember(Value = "CashAdvance")]
        CashAdvance,
        [EnumMember(Value = "CashDeposit")]
        CashDeposit,
        [EnumMember(Value = "PaidOut")]
        PaidOut
    }

    /// <summary>
    /// Nineteen units, with Other for anything not listed. Each string is matched exactly as
    /// written, including Meter beside Centimetre and Kilometre.
    /// </summary>
    internal enum UnitOfMeasure
    {
        [EnumMember(Value = "Case")]
        Case,
        [EnumMember(Value = "Foot")]
        Foot,
        [EnumMember(Value = "UKGallon")]
        UKGallon,
        [EnumMember(Value = "USGallon")]
        USGallon,
        [EnumMember(Value = "Gram")]
        Gram,
        [EnumMember(Value = "Inch")]
        Inch,
        [EnumMember(Value = "Kilogram")]
        Kilogram,
        [EnumMember(Value = "Pound")]
        Pound,
        [EnumMember(Value = "Meter")]
        Meter,
        [EnumMember(Value = "Centimetre")]
        Centimetre,
        [EnumMember(Value = "Litre")]
        Litre,
        [EnumMember(Value = "Centilitre")]
        Centilitre,
        [EnumMember(Value = "Ounce")]
        Ounce,
        [EnumMember(Value = "Quart")]
        Quart,
        [EnumMember(Value = "Pint")]
        Pint,
        [EnumMember(Value = "Mile")]
        Mile,
        [EnumMember(Value = "Kilometre")]
        Kilometre,
        [EnumMember(Value = "Yard")]
        Yard,
        [EnumMember(Value = "Other")]
        Other
    }

    /// <summary>
    /// An item is either unpaid or paid; Unpaid comes first and so is the default value.
    /// </summary>
    internal enum _vf_ItemStatus
    {
        [EnumMember(Value = "Unpaid")]
        Unpaid,
        [EnumMember(Value = "Paid")]
        Paid
    }
}
