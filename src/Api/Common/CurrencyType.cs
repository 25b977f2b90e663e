/*
 * Currency codes; EUR is declared first, so it is the default value.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum CurrencyType
    {
        EUR,
        NOK,
        SEK,
        DKK,
        GBP,
        USD,
        HKD,
        ISK
    }
}
