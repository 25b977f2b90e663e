/*
 * Message categories, each paired with the string in its JsonString attribute and numbered by
 * position from Abort 0 to UnKnown 25. The unknown member sits last rather than first, so the zero
 * value of an unset field is Abort. Several strings, such as "payment", "loyalty", "reversal" and
 * "display", recur in other enums here under different numbers.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum MessageCategory
    {
        [JsonString("abort")]
        Abort,

        [JsonString("admin")]
        Admin,

        [JsonString("balanceInquiry")]
        BalanceInquiry,

        [JsonString("cardAcquisition")]
        CardAcquisition,

        [JsonString("diagnosis")]
        Diagnosis,

        [JsonString("display")]
        Display,

        [JsonString("enableService")]
        EnableService,

        [JsonString("event")]
        Event,

        [JsonString("getTotals")]
        GetTotals,

        [JsonString("input")]
        Input,

        [JsonString("login")]
        Login,

        [JsonString("logout")]
        Logout,

        [JsonString("loyalty")]
        Loyalty,

        [JsonString("payment")]
        Payment,

        [JsonString("pin")]
        PIN,

        [JsonString("print")]
        Print,

        [JsonString("cardReaderAPDU")]
        CardReaderAPDU,

        [JsonString("cardReaderInit")]
        CardReaderInit,

        [JsonString("cardReaderPowerOff")]
        CardReaderPowerOff,

        [JsonString("reconciliation")]
        Reconciliation,

        [JsonString("reversal")]
        Reversal,

        [JsonString("storedValue")]
        StoredValue,

        [JsonString("transactionStatus")]
        TransactionStatus,

        [JsonString("accountSelection")]
        AccountSelection,

        [JsonString("accountOperationSelection")]
        AccountOperationSelection,

        /// <summary>
        /// The member name is UnKnown with a capital K, while its attribute string is "unknown".
        /// </summary>
        [JsonString("unknown")]
        UnKnown
    }
}
