/*
 * Transport enums describing barcodes: the QR Code encoding mode, the QR Code error-correction
 * level and the barcode symbology, each serialized through its EnumMember value.
 */
using System.Runtime.Serialization;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Barcode
{
    internal enum QRCodeEncodingMode
    {
        [EnumMember(Value = "Numeric")]
        Numeric,
        [EnumMember(Value = "Alphanumeric")]
        Alphanumeric,
        [EnumMember(Value = "Binary")]
        Binary,
        [EnumMember(Value = "Kanji")]
        Kanji,
    }
    /// <summary>
    /// The four QR Code error-correction levels, from L, the lowest, to H, the highest; the single
    /// letters are also the serialized values.
    /// </summary>
    internal enum QRCodeErrorCorrection
    {
        [EnumMember(Value = "L")]
        L,
        [EnumMember(Value = "M")]
        M,
        [EnumMember(Value="Q")]
        Q,
        [EnumMember(Value = "H")]
        H,
    }
    internal enum BarcodeType
    {
        [EnumMember(Value = "EAN8")]
        EAN8,
        [EnumMember(Value = "EAN13")]
        EAN13,
        [EnumMember(Value = "UPCA")]
        UPCA,
        [EnumMember(Value = "UPCE")]
        UPCE,
        [EnumMember(Value = "Code25")]
        Code25,
        [EnumMember(Value = "Code128")]
        Code128,
        [EnumMember(Value = "PDF417")]
        PDF417,
        [EnumMember(Value = "QRCode")]
        QRCode,
        [EnumMember(Value = "Aztec")]
        Aztec
    }
}
