/*
 * Transaction kinds, each paired with the string in its JsonString attribute and numbered Debit 0
 * to ReverseRebate 17. Five kinds (debit, credit, award, redemption, rebate) each have a reverse
 * member, and Declined 10 and Failed 11 sit in the same list. Strings shared with PaymentType
 * carry different numbers, so no value maps across by a cast.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum TransactionType
    {
        [JsonString("debit")]
        Debit,

        [JsonString("credit")]
        Credit,

        [JsonString("reverseDebit")]
        ReverseDebit,

        [JsonString("reverseCredit")]
        ReverseCredit,

        [JsonString("oneTimeReservation")]
        OneTimeReservation,

        [JsonString("completeDeferred")]
        CompleteDeferred,

        [JsonString("firstReservation")]
        FirstReservation,

        [JsonString("updateReservation")]
        UpdateReservation,

        [JsonString("completedReservation")]
        CompletedReservation,

        [JsonString("cashAdvance")]
        CashAdvance,

        [JsonString("declined")]
        Declined,

        [JsonString("failed")]
        Failed,

        [JsonString("award")]
        Award,

        [JsonString("reverseAward")]
        ReverseAward,

        [JsonString("redemption")]
        Redemption,

        [JsonString("reverseRedemption")]
        ReverseRedemption,

        [JsonString("rebate")]
        Rebate,

        [JsonString("reverseRebate")]
        ReverseRebate
    }
}
