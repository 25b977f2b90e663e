/*
 * Loyalty identification support levels, from NoCard through LinkedCard.
 */
namespace Ixdara.Vim.Api.Common.Loyalty
{
    public enum IdentificationSupportType
    {
        NoCard,
        LoyaltyCard,
        HybridCard,
        LinkedCard
    }
}
