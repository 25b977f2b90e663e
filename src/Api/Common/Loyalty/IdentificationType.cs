/*
 * Loyalty identification kinds: PAN, track 2 data, account number or phone number.
 */
namespace Ixdara.Vim.Api.Common.Loyalty
{
    public enum IdentificationType
    {
        PAN,
        ISOTrack2,
        AccountNumber,
        PhoneNumber
    }
}
