/*
 * Payment kinds paired with JsonString strings, Normal 0 to PaidOut 8. TransactionType shares some
 * strings under other numbers, such as "oneTimeReservation" at 2 here and 4 there, so a cast
 * between the two types changes the meaning.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum PaymentType
    {
        [JsonString("normal")]
        Normal,

        [JsonString("refund")]
        Refund,

        [JsonString("oneTimeReservation")]
        OneTimeReservation,

        [JsonString("firstReservation")]
        FirstReservation,

        [JsonString("updateReservation")]
        UpdateReservation,

        [JsonString("completion")]
        Completion,

        [JsonString("cashAdvance")]
        CashAdvance,

        [JsonString("cashDeposit")]
        CashDeposit,

        [JsonString("paidOut")]
        PaidOut
    }
}
