/*
 * Payment instrument kinds paired with JsonString strings, Card 0 to AlternativePayment 5; because
 * Card is first, it is the value of an unset field.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum PaymentInstrumentType
    {
        [JsonString("card")]
        Card,

        [JsonString("check")]
        Check,

        [JsonString("mobile")]
        Mobile,

        [JsonString("storedValue")]
        StoredValue,

        [JsonString("cash")]
        Cash,

        [JsonString("alternativePayment")]
        AlternativePayment
    }
}
