/*
 * Error conditions, each paired with the string in its JsonString attribute and numbered in
 * declaration order from Aborted 0 to WrongPIN 16. TokenErrorCondition shares five of these
 * strings under other numbers; for example NotFound is 9 here but 0 there, so a cast between the
 * two types changes the condition.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum ErrorCondition
    {
        [JsonString("aborted")]
        Aborted,

        [JsonString("busy")]
        Busy,

        [JsonString("cancel")]
        Cancel,

        [JsonString("deviceOut")]
        DeviceOut,

        [JsonString("insertedCard")]
        InsertedCard,

        [JsonString("inProgress")]
        InProgress,

        [JsonString("loggedOut")]
        LoggedOut,

        [JsonString("messageFormat")]
        MessageFormat,

        [JsonString("notAllowed")]
        NotAllowed,

        [JsonString("notFound")]
        NotFound,

        [JsonString("paymentRestriction")]
        PaymentRestriction,

        [JsonString("refusal")]
        Refusal,

        [JsonString("unavailableDevice")]
        UnavailableDevice,

        [JsonString("unavailableService")]
        UnavailableService,

        [JsonString("invalidCard")]
        InvalidCard,

        [JsonString("unreachableHost")]
        UnreachableHost,

        [JsonString("wrongPIN")]
        WrongPIN
    }
}
