/*
 * Whether loyalty handling is Forbidden or Allowed; Forbidden is the default.
 */
namespace Ixdara.Vim.Api.Common.Loyalty
{
    public enum LoyaltyHandlingType
    {
        Forbidden,
        Allowed
    }
}
