/*
 * Holds a loyalty amount with its unit and currency; both the unit and the amount may be left
 * unset.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    internal class LoyaltyAmount
    {
        public LoyaltyUnit? LoyaltyUnit;
        public string Currency;
        public decimal? AmountValue;
    }
}
