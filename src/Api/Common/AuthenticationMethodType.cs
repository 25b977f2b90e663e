/*
 * Nine authentication method values; their declared order fixes the underlying integers, with
 * Bypass as 0.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum AuthenticationMethodType
    {
        Bypass,
        ManualVerification,
        MerchantAuthentication,
        OfflinePIN,
        OnLinePIN,
        PaperSignature,
        SignatureCapture,
        UnknownMethod,
        CombinedMethod
    }
}
