/*
 * Transport enums for account operations and account states. Each EnumMember value gives the
 * string written when a serializer that honors EnumMember writes the member; here that string is
 * identical to the member name.
 */
using System.Runtime.Serialization;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Account
{
    internal enum AccountOperation
    {
        [EnumMember(Value = "CompletePayment")]
        CompletePayment,
        [EnumMember(Value = "PartialPayment")]
        PartialPayment,
        [EnumMember(Value = "Reversal")]
        Reversal,
        [EnumMember(Value = "Refund")]
        Refund,
        [EnumMember(Value = "PrintAccount")]
        PrintAccount,
        [EnumMember(Value = "PrintReceipt")]
        PrintReceipt
    }

    internal enum AccountStatus
    {
        [EnumMember(Value = "Open")]
        Open,
        [EnumMember(Value = "Locked")]
        Locked,
        [EnumMember(Value = "Closed")]
        Closed
    }
}
