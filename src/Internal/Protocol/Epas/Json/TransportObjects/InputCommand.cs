/*
 * Input commands, each paired with a JsonString string and numbered GetAnyKey 0 to
 * SignatureCapture 11. The string "signatureCapture" also appears in AuthenticationMethod and
 * SaleCapabilities, but each type numbers it differently: 11 here, 9 in AuthenticationMethod and
 * 15 in SaleCapabilities.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum InputCommand
    {
        [JsonString("getAnyKey")]
        GetAnyKey,

        [JsonString("getConfirmation")]
        GetConfirmation,

        [JsonString("siteManager")]
        SiteManager,

        [JsonString("textString")]
        TextString,

        [JsonString("digitString")]
        DigitString,

        [JsonString("decimalString")]
        DecimalString,

        [JsonString("getFunctionKey")]
        GetFunctionKey,

        [JsonString("getMenuEntry")]
        GetMenuEntry,

        [JsonString("password")]
        Password,

        [JsonString("email")]
        Email,

        [JsonString("barcode")]
        Barcode,

        [JsonString("signatureCapture")]
        SignatureCapture
    }
}
