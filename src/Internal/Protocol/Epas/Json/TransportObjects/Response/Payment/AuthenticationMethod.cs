/*
 * Lists the authentication methods a payment response can report, each numbered by its position
 * from zero.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Payment
{
    #region Usings

    using System.Diagnostics.CodeAnalysis;

    #endregion

    // Ignore Spelling: Epas

    /// <summary>
    /// The authentication method enum.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Reviewed. Suppression is OK here.")]
    internal enum AuthenticationMethod
    {
        /// <summary>
        /// Bypass is 0, so an unset AuthenticationMethod reads as Bypass rather than UnknownMethod,
        /// which is 10.
        /// </summary>
        Bypass,
        ManualVerification,
        MerchantAuthentication,
        OfflinePIN,
        OnLinePIN,
        PaperSignature,
        SecuredChannel,	
        SecureCertificate,
        SecureNoCertificate,
        SignatureCapture,        
        UnknownMethod,
    }
}
