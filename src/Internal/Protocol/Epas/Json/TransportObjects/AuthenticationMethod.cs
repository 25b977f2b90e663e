/*
 * Authentication methods, each paired with the string in its JsonString attribute; values run from
 * Bypass 0 to UnknownMethod 10 in declaration order, so inserting a member shifts every later
 * number.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    [Serializable]
    internal enum AuthenticationMethod	{
        [JsonString("bypass")]
        Bypass,

        [JsonString("manualVerification")]
        ManualVerification,

        [JsonString("merchantAuthentication")]
        MerchantAuthentication,

        [JsonString("offlinePIN")]
        OfflinePIN,

        /// <summary>
        /// The member name is OnLinePIN but its attribute string is "onlinePIN", so the two differ
        /// in case.
        /// </summary>
        [JsonString("onlinePIN")]
        OnLinePIN,

        [JsonString("paperSignature")]
        PaperSignature,

        [JsonString("securedChannel")]
        SecuredChannel,

        [JsonString("secureCertificate")]
        SecureCertificate,

        [JsonString("secureNoCertificate")]
        SecureNoCertificate,

        [JsonString("signatureCapture")]
        SignatureCapture,

        [JsonString("unknownMethod")]
        UnknownMethod
    }
}
